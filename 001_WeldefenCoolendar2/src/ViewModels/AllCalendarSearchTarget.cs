/*
 * Three search fields, Name, Description and Owner, valued zero to two.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum AllCalendarSearchTarget {

        Name,

        Description,

        Owner,
    }
}
