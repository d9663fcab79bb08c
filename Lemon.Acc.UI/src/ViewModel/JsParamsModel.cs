/*
 * Message from JsFuntionsModel to its subscribers: a type name plus optional anonymous arguments.
 */
using System;

namespace Lemon.Acc.UI.ViewModel
{
    public class JsParamsModel
    {
        public string Type { get; set; }

        public object Params { get; set; }

        public JsParamsModel(string type)
        {
            Type = type;
        }
    }
}
