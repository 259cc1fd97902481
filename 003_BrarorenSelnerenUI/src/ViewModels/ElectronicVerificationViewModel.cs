/*
 * Supplies only the fixed Name and Title strings the base view model requires, while its
 * constructor and the Awake, Initialize and OnExit hooks do nothing.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using System.ComponentModel;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ElectronicVerificationViewModel : BaseViewModel, INotifyPropertyChanged
    {
        public ElectronicVerificationViewModel()
        {
        }

        public override string Name => "ElectronicVerificationViewModel";

        public override string Title => "ElectronicVerificationViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            
        }

        

        public override void OnExit()
        {
        }
    }
}
