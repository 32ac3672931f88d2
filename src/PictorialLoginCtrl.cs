/*
 * Declares the shared Mode enum, whose three values default to 0, 1 and 2.
 */
using System.Windows.Forms;

using Microsoft.Win32;
using Microsoft.Ink;

namespace torleLix.PictorialLoginCtrl
{
    #region 共通で使える定義

    public enum Mode
    {
        Verify,
        RegisterDraft,
        RegisterConfirm
    }
    #endregion
}
