/*
 * Models a folder and its workspace, letting flat workspace fields fill the nested WWorkspace.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    public class WFolder
    {
        public string ServerName { get; set; }

        public WWorkspace Workspace { get; set; }

        //!\brief The flat form of the workspace; setting it gives Workspace a value.
        public string Workspace_ID
        {
            get { return Workspace?.ID; }
            // Creates the workspace on first set, so setting ID and then Name fills one
            // WWorkspace; the getters give null while it is unset.
            set { (Workspace ?? (Workspace = new WWorkspace())).ID = value; }
        }

        public string Workspace_Name
        {
            get { return Workspace?.Name; }
            set { (Workspace ?? (Workspace = new WWorkspace())).Name = value; }
        }
    }

    public class WWorkspace : IWWorkspace
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ServerName { get; set; }
    }
}
