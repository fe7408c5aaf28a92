/*
 * Builds the confirmation text for removing groups and users from a share list and asks it as an
 * OK/Cancel question.
 */
using System.Windows;

namespace Weldefen.Coolendar2
{
    public static partial class UIHelper
    {
        /// <summary>
        /// Asks before groups and users leave an editor's share list; defaults to Cancel.
        /// </summary>
        public static MessageBoxResult AskDeleteCommunityItemsFromShareList(int groupCount, int userCount)
        {
            // The text depends on which count is zero: no users gives the groups-only text, no
            // groups the users-only text, otherwise both; 0 and 0 gives the groups text with 0.
            var message = userCount == 0 ? string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNGroupsFromShareList, groupCount)
                : groupCount == 0 ? string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNUsersFromShareList, userCount)
                : string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNGroupsNTheNUsersFromShareList, groupCount, userCount);
            return AskOkCancel(message, MessageBoxResult.Cancel);
        }
    }
}
