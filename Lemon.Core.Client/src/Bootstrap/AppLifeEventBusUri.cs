/*
 * Gives life event names URI value semantics: a string converts implicitly, and == and != defer to
 * Uri equality instead of reference identity.
 */
using System;

namespace Lemon.Core.Client.Bootstrap
{
    /// <summary>
    /// An event such as "Start://Acc"; compared as URIs, so scheme and host ignore case.
    /// </summary>
    public class AppLifeEventBusUri : Uri
    {
        public AppLifeEventBusUri(string uri) : base(uri)
        {
        }

        /// <summary>
        /// A string that is not an absolute URI throws UriFormatException here.
        /// </summary>
        public static implicit operator AppLifeEventBusUri(string uri)
        {
            return new AppLifeEventBusUri(uri);
        }

        public static bool operator ==(AppLifeEventBusUri left, AppLifeEventBusUri right)
        {
            // The static object.Equals makes two nulls equal and one null unequal before it calls
            // Uri.Equals.
            return Equals(left, right);
        }

        public static bool operator !=(AppLifeEventBusUri left, AppLifeEventBusUri right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object comparand)
        {
            return base.Equals(comparand);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
