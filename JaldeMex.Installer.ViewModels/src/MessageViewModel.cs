/*
 * Holds one message string for display and raises a change notification each time Message is set;
 * it has no other state and no cleanup work.
 */
namespace JaldeMex.Installer.ViewModels
{
    public class MessageViewModel : ViewModelBase
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                this.RaisePropertyChanged("Message");
            }
        }

        public MessageViewModel()
        {
        }

        public override void Cleanup()
        {
        }
    }
}
