/*
 * Turns a JSON profile into a WFolder from the first entry of output_data.selected, giving the
 * folder and its workspace the passed server name and returning that workspace through the out
 * parameter. A failure before a folder is built is logged as a warning and leaves both results
 * null.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Runtime.InteropServices;

using Newtonsoft.Json.Linq;

namespace Com.weldaVo.iwCommandUtilities
{
    [ComVisible(true)]
    [Guid("A8B8D01F-73ED-4096-BB5C-9DF6ED13132A"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("Com.weldaVo.iwCommandUtilities.WFolderManager")]
    //does not have companion interface. Not a factory class.
    //All non-static members are protected.
    public class WFolderManager
    {
        //!\brief only static function are available.
        protected WFolderManager() { }

        //!\brief parse wFolder from output_data
        public static WFolder GetWFolderFromOutputDataJson(string jsonProfile, string serverName, out IWWorkspace ws)
        {
            Log.TraceEnter();

            WFolder wFolder = null;
            ws = null;

            try
            {
                // Passing true makes a missing "selected" property throw into the catch, while a
                // missing output_data just yields null here.
                JToken selected = JToken.Parse(jsonProfile)?.SelectToken("output_data")?.SelectToken("selected", true);
                if (selected != null && selected.Type == Newtonsoft.Json.Linq.JTokenType.Array)
                {
                    // Each child is cast to JObject, so a non-object entry throws; the loop breaks
                    // after the first entry, ignoring later ones.
                    foreach (JObject value in selected.Children())
                    {
                        wFolder = value.ToObject<WFolder>();
                        wFolder.ServerName = serverName;
                        if (wFolder.Workspace == null)
                        {
                            wFolder.Workspace_ID = value.SelectToken("workspace_id")?.ToString();
                            wFolder.Workspace_Name = value.SelectToken("workspace_name")?.ToString();
                        }

                        wFolder.Workspace.ServerName = serverName;
                        ws = wFolder.Workspace;
                        break;
                    }
                }
            }
            catch
            {
                Log.Warn(String.Format("Not valid json file: {0}",jsonProfile));
            }

            Log.TraceExit();
            return wFolder;
        }
    }
	
}
