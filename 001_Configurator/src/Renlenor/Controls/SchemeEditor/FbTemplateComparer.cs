/*
 * Treats two FBTemplateVM objects as equal when their Id values compare equal with ==.
 */
using System.Collections.Generic;
using Configurator;

namespace Renlenor.Controls.SchemeEditor
{
    public class FbTemplateComparer : IEqualityComparer<FBTemplateVM>
    {
        #region IEqualityComparer Members

        /// <summary>
        /// Both arguments are dereferenced directly, so a null x or y throws.
        /// </summary>
        public bool Equals(FBTemplateVM x, FBTemplateVM y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(FBTemplateVM obj)
        {
            byte[] b = obj.Id.ToByteArray();
            // Only the first byte of the Id's byte array is used, repeated into all four bytes; a
            // first byte of 0x12 gives 0x12121212.
            return (b[0] << 24) + (b[0] << 16) + (b[0] << 8) + b[0];
        }

        #endregion
    }
}
