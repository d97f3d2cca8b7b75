using MvvmCross.Plugins.Messenger;

namespace Helper.Models.Localisation
{
    /// <summary>
    /// Published when translations were loaded or merged.
    /// </summary>
    public class LanguageChangedMessage : MvxMessage
    {
        public LanguageChangedMessage(object sender) : base(sender)
        {
        }
    }
}
