using System.ComponentModel;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// CompanyInfo class 
    /// </summary>
    public class CompanyInfo : INotifyPropertyChanged
    {
        private string name;
        /// <summary>
        /// Returns the company name
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                // Only a real change raises PropertyChanged. Assigning the current value again
                // raises nothing.
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private string nip;
        /// <summary>
        /// Returns the NIP of company 
        /// </summary>
        public string NIP
        {
            get => nip;
            set
            {
                if (nip != value)
                {
                    nip = value;
                    NotifyPropertyChanged("NIP");
                }
            }
        }

        /// <summary>
        /// the property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Constructor
        /// </summary>
        public CompanyInfo()
        {
        }
        /// <summary>
        /// Constructor with initialize
        /// </summary>
        /// <param name="nip">taxpayer id</param>
        /// <param name="name">company name</param>
        public CompanyInfo(string nip, string name) : this()
        {
            // No handler can be attached yet, so these assignments reach no listeners.
            Name = name;
            NIP = nip;
        }
        /// <summary>
        /// clear all properties
        /// </summary>
        public void Clear()
        {
            // Name is assigned first, then NIP. Each raises its event only if it was not already
            // empty, so a null value becoming empty does notify.
            NIP = Name = string.Empty;
        }

        /// <summary>
        /// notify property changed
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }

}
