/*
 * Pairs a DCCToolSet value with the display name that GetDisplayName produces for it, so a list
 * can show readable names while keeping the value itself. Both properties are set once in the
 * constructor and have private setters.
 */
using LORVIVIO.Installer;
using System;

namespace Installer.ViewModel
{
    internal class DCCToolSetViewModel : ViewModelBase
    {
        #region Fields
        private DCCToolSet m_eToolSet;
        private String m_sFriendlyName;
        #endregion // Fields

        #region Properties
        public DCCToolSet ToolSet
        {
            get { return m_eToolSet; }
            private set
            {
                if (m_eToolSet != value)
                {
                    m_eToolSet = value;
                    this.NotifyPropertyChanged("ToolSet");
                }
            }
        }

        public String FriendlyName
        {
            get { return m_sFriendlyName; }
            private set
            {
                if (m_sFriendlyName != value)
                {
                    m_sFriendlyName = value;
                    this.NotifyPropertyChanged("FriendlyName");
                }
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public DCCToolSetViewModel(DCCToolSet toolSet)
        {
            this.ToolSet = toolSet;
            // The friendly name is derived once here and does not follow later changes of the
            // value.
            this.FriendlyName = toolSet.GetDisplayName();
        }
        #endregion // Constructor(s)
    }
}
