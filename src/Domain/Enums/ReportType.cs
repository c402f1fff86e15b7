/*
 * Lists the two report kinds as byte values.
 */
namespace Dorrabex.EvneNo.Web.Domain.Enums
{
    public enum ReportType : byte
    {
        /// <summary>
        /// Classic is 0, so default(ReportType) is Classic.
        /// </summary>
        Classic,
        Generic
    }
}
