/*
 * Declares an enum of two version values, SP2010 and SP2013.
 */
namespace MiriTia.Foundation.Common.Controls
{
    public enum SPVersion
    {
        /// <summary>
        /// Value zero, so an unassigned SPVersion defaults to SP2010.
        /// </summary>
        SP2010,
        SP2013
    }
}
