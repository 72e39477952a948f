/*
 * Lists stream output formats: plain text, two binary kinds and JDSUQTW.
 */
namespace EVTARA.FIT.Logging
{
    public enum StreamFormat
    {
        PlainText,
        JDSUQTW,
        Binary,
        FITBinary
    }

}
