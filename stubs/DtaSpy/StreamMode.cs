// Stand-in for DtaSpy's StreamMode (the DtaSpy package is not served); written from the callers in VALRITO.Libraries.Packager.
namespace DtaSpy
{
    /// <summary>Whether a <see cref="BizTalkMessagePartStream"/> reads packed data or writes it.</summary>
    public enum StreamMode
    {
        Read,
        Write
    }
}
