/*
 * Holds one camera error entry (code, type, severity and occurrence count) and reports each change
 * through INotifyPropertyChanged. Every setter compares the new value with its backing field and
 * raises PropertyChanged only when they differ, so assigning the same value twice gives a single
 * notification. ToString renders the entry as one summary line.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;


namespace JalbeNix.Vision.Data
{
    class CameraError : ICameraError, INotifyPropertyChanged
    {
        private string m_id;
        private CameraErrorType m_type;
        private int m_count;
        private CameraErrorSeverity m_severity;

        #region Public Properties

        public string ErrorCode
        {
            get { return m_id; }
            set
            {
                // Equal values are skipped so no redundant notification is raised; for strings the
                // != operator compares by value, so an equal but distinct string instance raises
                // nothing.
                if (value != m_id)
                {
                    m_id = value;
                    OnPropertyChanged();
                }
            }
        }

        public CameraErrorType ErrorType
        {
            get { return m_type; }
            set
            {
                if (value != m_type)
                {
                    m_type = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Count
        {
            get { return m_count; }
            set
            {
                if (value != m_count)
                {
                    m_count = value;
                    OnPropertyChanged();
                }
            }
        }

        public CameraErrorSeverity Severity
        {
            get { return m_severity; }
            set
            {
                if (value != m_severity)
                {
                    m_severity = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion
        #region Public Methods

        public override string ToString()
        {
            // For example, type CaptureError, code "E1", severity Warning and count 3 give
            // "CaptureError: E1 (Warning), Count: 3".
            return string.Format("{0}: {1} ({2}), Count: {3}", ErrorType, ErrorCode, Severity.ToString(), Count);
        }

        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so each setter raises its
        /// own name without passing a literal.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
