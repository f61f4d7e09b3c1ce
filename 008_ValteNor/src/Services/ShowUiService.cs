/*
 * Shows a modal PermissionView for the given uuid, name and timeout and returns its Permission.
 * Any ShowDialog result other than true gives a PERMISSION_NULL choice.
 */
using ValteNor.NotifyIcons;

namespace ValteNor.Services
{
    class ShowUiService : IShowUiService
    {
        public UserPermission ShowPermissionDialog( uint uuid, string name, int timeout )
        {
            //create dialog object
           var view = new PermissionView((int)uuid, name, timeout);
            //show dialog
            var show = view.ShowDialog();
            if (show.HasValue && show.Value)
            {
                return view.Permission;
            }
            //return user decision
            return new UserPermission() { Choice = PermissionChoice.PERMISSION_NULL};
        }
    }
}
