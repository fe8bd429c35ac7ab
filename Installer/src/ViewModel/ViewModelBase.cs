/*
 * Keeps per-property validation messages for view models and exposes them through
 * INotifyDataErrorInfo so a binding layer can display them. Derived classes call AddError,
 * RemoveError and ClearAllErrors. Each call that actually changes a property's list raises
 * ErrorsChanged for that property, and bindings then read the messages back through GetErrors and
 * HasErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using LORVIVIO.Editor;

namespace Installer.ViewModel
{

    internal abstract class ViewModelBase : NotifyPropertyChangedBase, INotifyDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Maps a property name to its messages. A key stays only while its list has entries,
        /// because RemoveError and ClearAllErrors drop emptied keys, and HasErrors relies on that.
        /// </summary>
        private IDictionary<String, List<String>> m_Errors;

        #endregion
        #region Events

        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        #region Constructors
        public ViewModelBase()
        {
            this.m_Errors = new Dictionary<String, List<String>>();
        }
        #endregion

        #region Methods

        protected void AddError(
            String property, String errorMessage, Boolean isWarning)
        {
            if (!this.m_Errors.ContainsKey(property))
            {
                this.m_Errors[property] = new List<String>();
            }

            // A duplicate message is ignored and raises no event. Errors go to the front and
            // warnings to the end, so adding warning W and then error E gives [E, W].
            if (!this.m_Errors[property].Contains(errorMessage))
            {
                if (isWarning)
                {
                    this.m_Errors[property].Add(errorMessage);
                }
                else
                {
                    this.m_Errors[property].Insert(0, errorMessage);
                }
                RaiseErrorsChanged(property);
            }
        }

        protected void RemoveError(String property, String errorMessage)
        {
            if (this.m_Errors.ContainsKey(property) &&
                this.m_Errors[property].Contains(errorMessage))
            {
                this.m_Errors[property].Remove(errorMessage);
                if (this.m_Errors[property].Count == 0)
                {
                    this.m_Errors.Remove(property);
                }

                RaiseErrorsChanged(property);
            }
        }

        protected void ClearAllErrors(String property)
        {
            if (this.m_Errors.ContainsKey(property))
            {
                this.m_Errors[property].Clear();
                this.m_Errors.Remove(property);
                RaiseErrorsChanged(property);
            }
        }

        protected void RaiseErrorsChanged(string property)
        {
            // With no subscribers the event field is null, so this check keeps the raise from
            // throwing.
            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, new DataErrorsChangedEventArgs(property));
            }
        }

        public IEnumerable GetErrors(string property)
        {
            // A null or empty name and a property with no messages both return null rather than an
            // empty sequence. Otherwise the stored list itself is returned.
            if (String.IsNullOrEmpty(property) || !this.m_Errors.ContainsKey(property))
            {
                return null;
            }
            else
            {
                return this.m_Errors[property];
            }
        }
        #endregion

        #region Properties

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public Boolean HasErrors
        {
            // True while any property holds at least one message, and warnings count too.
            get { return this.m_Errors.Count > 0; }
        }
        #endregion
    }

} // Installer.ViewModel
