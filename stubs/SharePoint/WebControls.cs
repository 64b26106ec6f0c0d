// Stand-in for SharePoint 2013's web controls (namespace Microsoft.SharePoint.WebControls): the form
// mode enum and a people picker that is a plain text box of comma-separated account names, each
// taken as resolved.
using System;
using System.Collections;
using System.Linq;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode
    {
        Invalid,
        Display,
        Edit,
        New
    }

    public class PickerEntity
    {
        public string Key { get; set; }
        public bool IsResolved { get; set; }
    }

    public class PeopleEditor : TextBox
    {
        public bool IsValid { get { return true; } }

        public string CommaSeparatedAccounts { get { return Text; } }

        public PickerEntity ValidateEntity(PickerEntity entity)
        {
            entity.IsResolved = !string.IsNullOrWhiteSpace(entity.Key);
            return entity;
        }

        public void UpdateEntities(ArrayList entities)
        {
            Text = string.Join(",", entities.Cast<PickerEntity>().Select(e => e.Key));
        }
    }
}
