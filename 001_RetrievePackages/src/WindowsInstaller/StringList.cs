/*
 * COM dispatch interface for a Windows Installer string list: Count and the indexer read its
 * items, and IEnumerable lets callers foreach over them.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;

namespace WindowsInstaller
{
  /// <summary>
  /// Provides list of strings
  /// </summary>
  [ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000C1095-0000-0000-C000-000000000046"), SuppressUnmanagedCodeSecurity()]
  public interface StringList : IEnumerable
  {
    [DispId(0)]
    string this[int Index] { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }

    [DispId(1)]
    int Count { [DispId(1)] get; }
  }
}
