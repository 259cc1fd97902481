using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings
    #endregion
    /// <summary>
    /// Defines the <see cref="CommissioningWarningViewModel" />.
    /// </summary>
    public class CommissioningWarningViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Runs when OK is pressed. This class never closes the pop-up itself, so the action has to
        /// close it if needed.
        /// </summary>
        private readonly Action _action;

        /// <summary>
        /// Defines the _okCommand.
        /// </summary>
        private ICommand _okCommand;
        /// <summary>
        /// Gets or sets the OkCommand.
        /// </summary>
        public ICommand OkCommand
        {
            get => _okCommand;
            set
            {
                _okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "CommissioningWarningViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "CommissioningWarningViewModel";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommissioningWarningViewModel"/> class.
        /// </summary>
        public CommissioningWarningViewModel(Action action)
        {
            // The action is not null-checked; a null action throws when OK is pressed.
            OkCommand = new RelayCommand(x => { OkCommandClick(); });
            _action = action;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The Initialize.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// The OkCommandClick.
        /// </summary>
        private void OkCommandClick()
        {
            _action.Invoke();
        }

        /// <summary>
        /// The Awake.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// The OnExit.
        /// </summary>
        public override void OnExit()
        {
        }
        #endregion
    }
}
