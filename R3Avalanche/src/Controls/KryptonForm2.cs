/*
 * Krypton form that turns off Krypton's own window chrome when the operating system type is one of
 * the three checked in the constructor.
 */
using System;
using ComponentFactory.Krypton.Toolkit;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
  public class KryptonForm2 : KryptonForm
  {
    private void KryptonForm2_Shown(object sender, EventArgs e)
    {
    }

    public KryptonForm2()
    {
      this.Shown += KryptonForm2_Shown;
      OSType osType = Utilities.GetOSType();
      if ( osType == OSType.WindowsVista || osType == OSType.Windows10 || osType == OSType.Windows10_1511 )
      {
        this.AllowFormChrome = false;
      }
    }
  }
}
