/*
 * COM dispatch interface to the Windows Installer automation object, exposing only
 * RelatedProducts: indexed by an upgrade code string, it returns a StringList of the product codes
 * installed under that upgrade code.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace WindowsInstaller
{
  /// <summary>
  /// Provides windows installer interface
  /// </summary>
  [ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000C1090-0000-0000-C000-000000000046"), SuppressUnmanagedCodeSecurity()]
  public interface Installer
  {
    [System.Runtime.CompilerServices.IndexerName("RelatedProducts")]
    [DispId(40)]
    StringList this[[In(), MarshalAs(UnmanagedType.BStr)] string UpgradeCode] { [return: MarshalAs(UnmanagedType.Interface)][DispId(40)] get; }
  }
}
