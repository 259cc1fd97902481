/*
 * Wraps two caller-supplied actions into bindable commands: cancel runs the closed action and
 * generate runs the report action, with the command parameter ignored in both cases.
 * IsGenerateReportButtonEnabled is a notifying flag for the view. Both actions are invoked without
 * null checks, so both constructor arguments must be non-null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class GenerateReportViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly Action _generateReportViewClosedEvent;
        private readonly Action _generateReportEvent;
        private bool _isGenerateReportButtonEnabled;

        public GenerateReportViewModel(Action generateReportViewClosedEvent, Action generateReportEvent)
        {
            _generateReportViewClosedEvent = generateReportViewClosedEvent;
            _generateReportEvent = generateReportEvent;
            // The methods take the command parameter as object, matching RelayCommand's delegate,
            // and ignore it.
            CancelGenerateReportCommand = new RelayCommand(CancelGenerateReport);
            GenerateReportCommand = new RelayCommand(GenerateReport);
            
        }

        private void GenerateReport(object obj)
        {
            _generateReportEvent.Invoke();
        }
       
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsGenerateReportButtonEnabled
        {
            get => _isGenerateReportButtonEnabled;
            set
            {
                _isGenerateReportButtonEnabled = value;
                OnPropertyChanged(nameof(IsGenerateReportButtonEnabled));
            }
        }

        private void CancelGenerateReport(object obj)
        {
            _generateReportViewClosedEvent.Invoke();
        }

        public ICommand CancelGenerateReportCommand { get; set; }
        public ICommand GenerateReportCommand { get; set; }
        
        
        public override string Name => "GenerateReportViewModel";

        public override string Title => "GenerateReportViewModel";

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
