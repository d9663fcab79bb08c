/*
 * Static map from controller name to its single instance, with lookups ignoring case.
 */
using ValteTia.Updater;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteTia.ShareService.Impl.Services
{
    public static class RouteTable
    {
        static Dictionary<string, WsApiController> _routers = new Dictionary<string, WsApiController>(StringComparer.OrdinalIgnoreCase);


        public static void Map(Func<IDictionary<string,WsApiController>> factory)
        {
            var controllers = factory();
            // Builds a new dictionary holding the old and new entries. A name already present
            // makes ToDictionary throw, so each name can be mapped only once.
            _routers = _routers.Concat(controllers).ToDictionary(k => k.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
        }

        public static bool TryGetController(string path, out WsApiController controller)
        {
            if(_routers.TryGetValue(path,out controller))
            {
                return true;
            }

            return false;
        }
    }
}
