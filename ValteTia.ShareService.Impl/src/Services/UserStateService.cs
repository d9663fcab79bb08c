/*
 * Defines an empty GetToken action. Its class name does not end in "Controller", so the reflection
 * scan does not route it.
 */
using Lemon.Core.Client.Http;
using ValteTia.ShareService.Impl;
using ValteTia.Updater;
using System;

namespace ValteTia.ShareService.Impl.Services
{
    public class UserStateService : WsApiController
    {
        public void GetToken()
        {

        }
   }
}
