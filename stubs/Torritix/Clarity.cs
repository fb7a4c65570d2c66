// Stand-in for the maker's Torritix.Clarity MVVM assembly: only the members that ObveLia calls.
using System;
using System.ComponentModel;
using System.Windows.Input;
using Torritix.Asimov.Configuration;
using Torritix.Asimov.UserSettings.Configuration;

namespace Torritix.Clarity.MVVM
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs the update, saves the settings and tells the view
        /// </summary>
        protected void UpdateViewSetting(Action update, string propertyName)
        {
            update();
            ConfigManager.Save(typeof(Settings));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => _canExecute();
        public void Execute(object parameter) => _execute();
    }
}
