/*
 * Checks a local offer code that arrives as the parameter of the ControlLoaded command and exposes
 * the result through bindable properties. The command passes the code to the facade's validator. A
 * valid code is stored in ValidLoc and IsValidLoc becomes true; otherwise only IsValidLoc is set
 * to false.
 */
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
namespace JaldeMex.Installer.ViewModels
{
    public class LocViewModel : ViewModelBase
    {
        private readonly IFacade _facade;
        private bool _isValidLoc;
        private RelayCommand<object> _userControlLoaded;
        private string _validLoc;

        public LocViewModel(IFacade facade)
        {
            this._facade = facade;
        }

        public string ValidLoc {
            get { return _validLoc; }
            set
            {
                _validLoc = value;
                RaisePropertyChanged("ValidLoc");
            }
        }

        public bool IsValidLoc
        {
            get { return _isValidLoc; }
            set
            {
                _isValidLoc = value;
                RaisePropertyChanged("IsValidLoc");
            }
        }

        public RelayCommand<object> ControlLoaded {
            get
            {
                // Created on first read and cached; the setter can replace it with another
                // command.
                return _userControlLoaded ?? (_userControlLoaded = new RelayCommand<object>(UserControlLoaded));
            }

            set {
                _userControlLoaded = value;
            }
        }

        internal void UserControlLoaded(object obj)
        {
            // A parameter that is not a string becomes null here and is still passed to the
            // validator.
            string validLoc = obj as string;
            if (_facade.ValidateLocalOfferCode(validLoc))
            {
                ValidLoc = validLoc;
                IsValidLoc = true;
            }
            else
            {
                // ValidLoc is left holding any earlier valid code.
                IsValidLoc = false;
            }
        }

        public override  void Cleanup()
        {
        }
    }
}
