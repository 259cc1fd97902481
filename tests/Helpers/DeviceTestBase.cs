using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.UI;
using Microsoft.Extensions.DependencyInjection;
using TripUnit;

namespace Braroren.Selneren.Tests.Helpers
{
    /// <summary>
    /// Tests against the trip unit played by DeviceSimulator: ProductService as App builds it, with
    /// DeviceManager and BusinessService, over the FTDI stand-in whose cable leads to the
    /// simulator. Each test starts with a fresh product; the FTDI cable's refinement file, which
    /// UseAcbEnergy replaces, and the view models' service provider are restored afterwards.
    /// </summary>
    public abstract class DeviceTestBase : IDisposable
    {
        private const string PortVariable = "FTD2XX_TCP_PORT";
        protected readonly DeviceSimulator _device = new();
        protected readonly ServiceProvider _provider;
        protected readonly IProductService _service;
        protected readonly byte[] _mccbRefinement = File.ReadAllBytes(Utils.RefinmentMCCBFile);
        private readonly IServiceProvider _previousProvider = DependencyInjection.ServiceProvider;

        protected static ProductDto Product => ConstantsProperties.GetProduct();

        protected DeviceTestBase(Action<IServiceCollection> register = null)
        {
            typeof(ConstantsProperties).GetField("_prod", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable(PortVariable, _device.Port.ToString());
            var services = new ServiceCollection()
                .AddSingleton<IDeviceManager, DeviceManager>()
                .AddSingleton<IBusinessService, BusinessService>()
                .AddSingleton<IProductService, ProductService>();
            register?.Invoke(services);
            _provider = services.BuildServiceProvider();
            _service = _provider.GetRequiredService<IProductService>();
        }

        /// <summary>
        /// DeviceHandler starts DispatcherTimers, so the view models get an IDeviceHandler that
        /// hands each call, under the same name, to ProductService (the one rename DeviceHandler
        /// makes, IsMCCBReadyToProtect, included).
        /// </summary>
        protected IDeviceHandler HandlerProxy() => UiRuleTests.DeviceHandlerProxy.Create((name, args) =>
            _service.GetType().GetMethods().First(m => !m.IsStatic && m.Name == (name == "IsMCCBReadyToProtect" ? "IsMCCBReadReadyToProtect" : name)
                && m.GetParameters().Length == args.Length).Invoke(_service, args));

        /// <summary>
        /// Sets device values by register name.
        /// </summary>
        protected void Given(params (string Name, long Value)[] values)
        {
            foreach (var (name, value) in values)
                _device.Set(name, value);
        }

        /// <summary>
        /// Plays an ACB Sentinel Energy LSIG: the host reaches ACBs through the CP2110 adapter,
        /// which cannot be played here, so the Energy refinement stands in for the FTDI cable's.
        /// </summary>
        protected void UseAcbEnergy()
        {
            File.Copy(Utils.RefinmentEnergyFile, Utils.RefinmentMCCBFile, overwrite: true);
            Given(("Trip unit type", 5));
        }

        /// <summary>
        /// A page whose constructor would start WPF timers or views, with no constructor run.
        /// </summary>
        protected static T Unbuilt<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

        protected static string RepositoryFolder()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Braroren.Selneren.sln"))) folder = folder.Parent;
            return folder.FullName;
        }

        /// <summary>
        /// The keys of each shipped language dictionary.
        /// </summary>
        protected static HashSet<string>[] LanguageKeys() =>
            Directory.GetFiles(Path.Combine(RepositoryFolder(), "005_BrarorenSelnerenApp", "src", "Resources"), "??.xaml")
                .Select(f => Regex.Matches(File.ReadAllText(f), "x:Key=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToHashSet()).ToArray();

        public virtual void Dispose()
        {
            DependencyInjection.ServiceProvider = _previousProvider;
            _service.Disconnect();
            _provider.Dispose();
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Environment.SetEnvironmentVariable(PortVariable, null);
            _device.Dispose();
        }
    }
}
