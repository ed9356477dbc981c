// Stand-in for the ActiveDs interop assembly (Windows ADSI type library) that the maker's build
// referenced: only the LargeInteger type PENLib's CExpPassFinder wraps, declared from the ADSI
// interface it reads (HighPart, LowPart).
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ActiveDs
{
    [ComImport, Guid("9068270B-0939-11D1-8BE1-00C04FD8D503"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IADsLargeInteger
    {
        int HighPart { get; set; }
        int LowPart { get; set; }
    }

    [ComImport, Guid("927971F5-0939-11D1-8BE1-00C04FD8D503"), ClassInterface(ClassInterfaceType.None)]
    public class LargeIntegerClass : IADsLargeInteger
    {
        public virtual extern int HighPart
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }

        public virtual extern int LowPart
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
    }
}
