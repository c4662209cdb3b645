/*
 * Registers the token service and the user-info service for dependency injection at priority
 * 20800. Both are transient, so each resolution builds a new instance, and each token service
 * reads its config afresh.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Modules;
using NormeLor.Service.Plugin.WeiXin.Program.Implementation;
using System;
using System.Collections.Generic;

namespace NormeLor.Service.Plugin.WeiXin.Program
{
    public class ModuleInitializer : ModuleInitializerBase, IModuleInitializer
    {
        public override IEnumerable<KeyValuePair<Int32, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities
        {
            get { return new Dictionary<Int32, Action<IServiceCollection>> { { 20800, AddCoreServices } }; }
        }
        private void AddCoreServices(IServiceCollection services)
        {
            // The user-info service depends on this registration through its constructor.
            services.AddTransient<IWxProgramTokenService, WxProgramTokenService>();
            services.AddTransient<IWxProgramUserInfoService, WxProgramUserInfoService>();
        }
    }
}
