using ALVARIO.License;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceProcess;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// What a service's licence gate asks of the licence, answered as an active licence with the modules given would
    /// answer (and not a Tools-only one), with the code ImAlive reads. It stands only in the test's own process, in place of
    /// the refusing licence client that the service's OnStart made (the programs keep that client).
    /// </summary>
    internal sealed class Licensed : RealProxy
    {
        public const string Code = "LICENCE-CODE";

        private readonly List<string> modules;

        private Licensed(string[] modules) : base(typeof(ILicenseInfo)) => this.modules = new List<string>(modules);

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var value = call.MethodName == "GetModules" ? modules : call.MethodName == "GetLicenseCode" ? Code : (object)(call.MethodName == "IsLicenseActive");
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }

        /// <summary>
        /// Starts the service in this process (OnStart), runs licensed with the licence in place of the service's own
        /// (its private licenseInfo), then puts its own back and stops it (OnStop).
        /// </summary>
        public static void Serve(ServiceBase service, Action licensed, params string[] modules)
        {
            var licence = service.GetType().GetField("licenseInfo", BindingFlags.Instance | BindingFlags.NonPublic);
            void Call(string method, params object[] args) => service.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
            Call("OnStart", new object[] { new string[0] });
            var refusing = licence.GetValue(service);
            licence.SetValue(service, new Licensed(modules).GetTransparentProxy());
            try
            {
                licensed();
            }
            finally
            {
                licence.SetValue(service, refusing);
                Call("OnStop");
            }
        }
    }
}
