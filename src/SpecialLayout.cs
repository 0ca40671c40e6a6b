using System;
using System.Runtime.InteropServices;
namespace B1CRBridge
{
    /// <summary>
    /// Instances of the <see cref="SpecialLayout"/> class are used to apply special
    /// layout to reports.
    /// </summary>
    [ComVisible(false)]
    public class SpecialLayout
    {
        /// <summary>
        /// String representation of the parameters variables.
        /// </summary>
        private string m_parameters;

        /// <summary>
        /// Creates an instance of the <see cref="SpecialLayout"/> class.
        /// </summary>
        /// <param name="paramters">String representation of the parameters variables</param>
        public SpecialLayout( string paramters )
        {
            this.m_parameters = paramters;
        }

        /// <summary>
        /// Applies special layout to report.
        /// </summary>
        /// <param name="report">Report to apply special layout</param>
        public void ApplySpeicalLayoutParameters( Report report )
        {
            // A null parameter string leaves the report untouched; an empty string is still passed
            // on to SetParametersInBatch.
            if( this.m_parameters != null )
            {
                report.SetParametersInBatch( this.m_parameters );
            }
        }
    }
}
