using System.Globalization;
using DalvaTix;
using Jalmebex.Tonometer;
using log4net;

namespace ZenneLix
{
    /// <summary>
    /// Creates and holds the program's model, its persistence, the device and server managers and
    /// the external system that started the program, if any.
    /// </summary>
    public class Session
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Session));
        private static readonly object sync = new object();
        private static Session instance;

        public static Session Instance
        {
            get
            {
                lock (sync)
                {
                    if (instance == null)
                        instance = new Session();
                    return instance;
                }
            }
        }

        private Session()
        {
            Persistence = new Persistence();
            Model = Persistence.LoadModel() ?? new Model();
            TonometerManager = new TonometerManager(new TonometerDevice(Model));
            RegistrationManager = new RegistrationManager();
            UpdateManager = new UpdateManager();
        }

        public Model Model { get; private set; }

        public Persistence Persistence { get; private set; }

        public TonometerManager TonometerManager { get; private set; }

        public IRegistrationManager RegistrationManager { get; private set; }

        public IUpdateManager UpdateManager { get; private set; }

        /// <summary>
        /// Null unless an external system started the program.
        /// </summary>
        public IExternalSystem ExternalSystem { get; private set; }

        public ITonometerDevice Device
        {
            get { return TonometerManager.Device; }
            set { TonometerManager.Device = value; }
        }

        /// <summary>
        /// Command line arguments mean the program was started by an EMR system.
        /// </summary>
        public void StartExternalSystem(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                ExternalSystem = null;
                return;
            }
            _log.Info("Started by an external system");
            IExternalSystem externalSystem = new EMRSystem();
            externalSystem.Configure(args);
            ExternalSystem = externalSystem;
        }

        public void CloseExternalSystem(ExportData data, CultureInfo ci, LocalizationAccessor localizer)
        {
            if (ExternalSystem != null)
                ExternalSystem.ExportData(data, ci, localizer);
        }
    }
}
