/*
 * Tracks a TestStepStatusEnum value for each of 27 test steps: six for each of L1, L2, L3 and N,
 * and three for GF. Each property stores its value in a backing field and raises PropertyChanged
 * with its own name on every set, so a bound view refreshes step by step. ResetStatus returns all
 * 27 to NotStarted through the setters, so the view is notified of each step.
 */
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.DTOs
{
    public class TestCurveStatus : NotifyPropertyChanged
    {
        /// <summary>
        /// Until a setter or ResetStatus runs, each field holds the enum's default value, the
        /// member whose underlying value is 0; no initializer sets NotStarted here.
        /// </summary>
        private TestStepStatusEnum _l1StartedStatus;
        private TestStepStatusEnum _l1LStartedStatus;
        private TestStepStatusEnum _l1SHiStartedStatus;
        private TestStepStatusEnum _l1SLoStartedStatus;
        private TestStepStatusEnum _l1IHiStartedStatus;
        private TestStepStatusEnum _l1ILoStartedStatus;
        /// <summary>
        /// The L2, L3 and N fields repeat the L1 layout one for one, so adding a step means adding
        /// a field, a property and a ResetStatus line in every group.
        /// </summary>
        private TestStepStatusEnum _l2StartedStatus;
        private TestStepStatusEnum _l2LStartedStatus;
        private TestStepStatusEnum _l2SHiStartedStatus;
        private TestStepStatusEnum _l2SLoStartedStatus;
        private TestStepStatusEnum _l2IHiStartedStatus;
        private TestStepStatusEnum _l2ILoStartedStatus;
        private TestStepStatusEnum _l3StartedStatus;
        private TestStepStatusEnum _l3LStartedStatus;
        private TestStepStatusEnum _l3SHiStartedStatus;
        private TestStepStatusEnum _l3SLoStartedStatus;
        private TestStepStatusEnum _l3IHiStartedStatus;
        private TestStepStatusEnum _l3ILoStartedStatus;
        private TestStepStatusEnum _nStartedStatus;
        private TestStepStatusEnum _nLStartedStatus;
        private TestStepStatusEnum _nSHiStartedStatus;
        private TestStepStatusEnum _nSLoStartedStatus;
        private TestStepStatusEnum _nIHiStartedStatus;
        private TestStepStatusEnum _nILoStartedStatus;
        private TestStepStatusEnum _gFStartedStatus;
        private TestStepStatusEnum _gFLoStartedStatus;
        private TestStepStatusEnum _gFHiStartedStatus;

        /// <summary>
        /// The setter has no equality check, so assigning the current value again still raises
        /// PropertyChanged and re-triggers bound updates.
        /// </summary>
        public TestStepStatusEnum L1StartedStatus
        {
            get { return _l1StartedStatus; }
            set
            {
                _l1StartedStatus = value;
                // The string passed must match the property name exactly; a misspelling compiles
                // but leaves the view showing a stale status.
                OnPropertyChanged("L1StartedStatus");
            }
        }
        /// <summary>
        /// The step properties are independent of each other: setting one neither changes nor
        /// notifies any other, so callers must set each step they need.
        /// </summary>
        public TestStepStatusEnum L1LStartedStatus
        {
            get { return _l1LStartedStatus; }
            set
            {
                _l1LStartedStatus = value;
                OnPropertyChanged("L1LStartedStatus");
            }
        }
        /// <summary>
        /// The S steps come as a Hi/Lo pair of separate properties, so each end holds its own
        /// status; for example, Hi can be updated while Lo stays NotStarted.
        /// </summary>
        public TestStepStatusEnum L1SHiStartedStatus
        {
            get { return _l1SHiStartedStatus; }
            set
            {
                _l1SHiStartedStatus = value;
                OnPropertyChanged("L1SHiStartedStatus");
            }
        }

        public TestStepStatusEnum L1SLoStartedStatus
        {
            get { return _l1SLoStartedStatus; }
            set
            {
                _l1SLoStartedStatus = value;
                OnPropertyChanged("L1SLoStartedStatus");
            }
        }

        public TestStepStatusEnum L1IHiStartedStatus
        {
            get { return _l1IHiStartedStatus; }
            set
            {
                _l1IHiStartedStatus = value;
                OnPropertyChanged("L1IHiStartedStatus");
            }
        }

        public TestStepStatusEnum L1ILoStartedStatus
        {
            get { return _l1ILoStartedStatus; }
            set
            {
                _l1ILoStartedStatus = value;
                OnPropertyChanged("L1ILoStartedStatus");
            }
        }

        /// <summary>
        /// The L2 properties follow the same store-then-notify pattern as L1 and notify only their
        /// own names.
        /// </summary>
        public TestStepStatusEnum L2StartedStatus
        {
            get { return _l2StartedStatus; }
            set
            {
                _l2StartedStatus = value;
                OnPropertyChanged("L2StartedStatus");
            }
        }

        public TestStepStatusEnum L2LStartedStatus
        {
            get { return _l2LStartedStatus; }
            set
            {
                _l2LStartedStatus = value;
                OnPropertyChanged("L2LStartedStatus");
            }
        }

        public TestStepStatusEnum L2SHiStartedStatus
        {
            get { return _l2SHiStartedStatus; }
            set
            {
                _l2SHiStartedStatus = value;
                OnPropertyChanged("L2SHiStartedStatus");
            }
        }
        public TestStepStatusEnum L2SLoStartedStatus
        {
            get { return _l2SLoStartedStatus; }
            set
            {
                _l2SLoStartedStatus = value;
                OnPropertyChanged("L2SLoStartedStatus");
            }
        }
        public TestStepStatusEnum L2IHiStartedStatus
        {
            get { return _l2IHiStartedStatus; }
            set
            {
                _l2IHiStartedStatus = value;
                OnPropertyChanged("L2IHiStartedStatus");
            }
        }
        public TestStepStatusEnum L2ILoStartedStatus
        {
            get { return _l2ILoStartedStatus; }
            set
            {
                _l2ILoStartedStatus = value;
                OnPropertyChanged("L2ILoStartedStatus");
            }
        }

        /// <summary>
        /// The L3 group has the same six-step layout and notification pattern as L1 and L2.
        /// </summary>
        public TestStepStatusEnum L3StartedStatus
        {
            get { return _l3StartedStatus; }
            set
            {
                _l3StartedStatus = value;
                OnPropertyChanged("L3StartedStatus");
            }
        }
        public TestStepStatusEnum L3LStartedStatus
        {
            get { return _l3LStartedStatus; }
            set
            {
                _l3LStartedStatus = value;
                OnPropertyChanged("L3LStartedStatus");
            }
        }

        public TestStepStatusEnum L3SHiStartedStatus
        {
            get { return _l3SHiStartedStatus; }
            set
            {
                _l3SHiStartedStatus = value;
                OnPropertyChanged("L3SHiStartedStatus");
            }
        }

        public TestStepStatusEnum L3SLoStartedStatus
        {
            get { return _l3SLoStartedStatus; }
            set
            {
                _l3SLoStartedStatus = value;
                OnPropertyChanged("L3SLoStartedStatus");
            }
        }

        public TestStepStatusEnum L3IHiStartedStatus
        {
            get { return _l3IHiStartedStatus; }
            set
            {
                _l3IHiStartedStatus = value;
                OnPropertyChanged("L3IHiStartedStatus");
            }
        }

        public TestStepStatusEnum L3ILoStartedStatus
        {
            get { return _l3ILoStartedStatus; }
            set
            {
                _l3ILoStartedStatus = value;
                OnPropertyChanged("L3ILoStartedStatus");
            }
        }

        /// <summary>
        /// The N group uses the same six steps as the L groups.
        /// </summary>
        public TestStepStatusEnum NStartedStatus
        {
            get { return _nStartedStatus; }
            set
            {
                _nStartedStatus = value;
                OnPropertyChanged("NStartedStatus");
            }
        }
        public TestStepStatusEnum NLStartedStatus
        {
            get { return _nLStartedStatus; }
            set
            {
                _nLStartedStatus = value;
                OnPropertyChanged("NLStartedStatus");
            }
        }

        public TestStepStatusEnum NSHiStartedStatus
        {
            get { return _nSHiStartedStatus; }
            set
            {
                _nSHiStartedStatus = value;
                OnPropertyChanged("NSHiStartedStatus");
            }
        }

        public TestStepStatusEnum NSLoStartedStatus
        {
            get { return _nSLoStartedStatus; }
            set
            {
                _nSLoStartedStatus = value;
                OnPropertyChanged("NSLoStartedStatus");
            }
        }

        public TestStepStatusEnum NIHiStartedStatus
        {
            get { return _nIHiStartedStatus; }
            set
            {
                _nIHiStartedStatus = value;
                OnPropertyChanged("NIHiStartedStatus");
            }
        }

        public TestStepStatusEnum NILoStartedStatus
        {
            get { return _nILoStartedStatus; }
            set
            {
                _nILoStartedStatus = value;
                OnPropertyChanged("NILoStartedStatus");
            }
        }

        public TestStepStatusEnum GFStartedStatus
        {
            get { return _gFStartedStatus; }
            set
            {
                _gFStartedStatus = value;
                OnPropertyChanged("GFStartedStatus");
            }
        }

        public TestStepStatusEnum GFLoStartedStatus
        {
            get { return _gFLoStartedStatus; }
            set
            {
                _gFLoStartedStatus = value;
                OnPropertyChanged("GFLoStartedStatus");
            }
        }

        public TestStepStatusEnum GFHiStartedStatus
        {
            get { return _gFHiStartedStatus; }
            set
            {
                _gFHiStartedStatus = value;
                OnPropertyChanged("GFHiStartedStatus");
            }
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so every call raises 27
        /// PropertyChanged events, one per step, including for steps already at NotStarted.
        /// </summary>
        public void ResetStatus()
        {
            this.L1StartedStatus = TestStepStatusEnum.NotStarted;
            this.L1LStartedStatus = TestStepStatusEnum.NotStarted;
            // Within each group, Lo is reset before Hi, the reverse of declaration order. Since no
            // setter reads another property, the order only changes the sequence in which
            // notifications arrive.
            this.L1SLoStartedStatus = TestStepStatusEnum.NotStarted;
            this.L1SHiStartedStatus = TestStepStatusEnum.NotStarted;
            this.L1ILoStartedStatus = TestStepStatusEnum.NotStarted;
            this.L1IHiStartedStatus = TestStepStatusEnum.NotStarted;
            this.L2StartedStatus = TestStepStatusEnum.NotStarted;
            this.L2LStartedStatus = TestStepStatusEnum.NotStarted;
            this.L2SLoStartedStatus = TestStepStatusEnum.NotStarted;
            this.L2SHiStartedStatus = TestStepStatusEnum.NotStarted;
            this.L2ILoStartedStatus = TestStepStatusEnum.NotStarted;
            this.L2IHiStartedStatus = TestStepStatusEnum.NotStarted;
            this.L3StartedStatus = TestStepStatusEnum.NotStarted;
            this.L3LStartedStatus = TestStepStatusEnum.NotStarted;
            this.L3SLoStartedStatus = TestStepStatusEnum.NotStarted;
            this.L3SHiStartedStatus = TestStepStatusEnum.NotStarted;
            this.L3ILoStartedStatus = TestStepStatusEnum.NotStarted;
            this.L3IHiStartedStatus = TestStepStatusEnum.NotStarted;
            // The N group is reset over the same six steps as each L group.
            this.NStartedStatus = TestStepStatusEnum.NotStarted;
            this.NLStartedStatus = TestStepStatusEnum.NotStarted;
            this.NSLoStartedStatus = TestStepStatusEnum.NotStarted;
            this.NSHiStartedStatus = TestStepStatusEnum.NotStarted;
            this.NILoStartedStatus = TestStepStatusEnum.NotStarted;
            this.NIHiStartedStatus = TestStepStatusEnum.NotStarted;
            // The three GF lines match its three properties. Any step added to the class needs a
            // line here too, or it will keep its old status after a reset.
            this.GFStartedStatus = TestStepStatusEnum.NotStarted;
            this.GFLoStartedStatus = TestStepStatusEnum.NotStarted;
            this.GFHiStartedStatus = TestStepStatusEnum.NotStarted;
        }
    }
}
