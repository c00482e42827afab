/*
 * Builds weldaVo objects from IDs of the form Database!DocNum.VersionNumber and from a command's
 * context items. Both ID parsers split on the first '!' and the first '.' after it, and
 * GetSelectedObjects feeds string items through the string-based parser via AddObjectFromID.
 * Collections are created only when something is added, so callers get null when no usable item is
 * found.
 */
using System;
using System.Collections;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
	public class WIDManager
	{
		public WIDManager()
		{
		}
	
		/// <summary>
		/// Fills Database on the passed object only when it is empty, and when both numbers parse
		/// above zero replaces the reference with a document holding them; an existing IWDocument
		/// is updated in place, any other object is swapped for a new WDocument.
		/// </summary>
		static public void GetPartialObjectInfoFromID(ref IWObject wObj)
		{
			if (wObj == null || string.IsNullOrEmpty(wObj.ID))
				return;

			Log.TraceEnter();

			// Database!DocNum.VersionNumber
			string wsID = wObj.ID;
			string wsDatabase = wObj.Database;
			long wdocVersion = 0;
			long wnDocNum = 0;

			// For "ACTIVE!1234.5", '!' is at 6 and the '.' search from there finds 11, giving
			// database "ACTIVE", version "5" from index 12 and doc number "1234" from index 7 with
			// length 11-6-1=4. A '!' at index 0 or none parses nothing.
			int nIndex = wsID.IndexOf('!');
			if (nIndex > 0)
			{
				wsDatabase = wsID.Substring(0, nIndex);

				int nIndex2 = wsID.IndexOf('.', nIndex);
				// A trailing '.' with nothing after it fails the length check, so both numbers
				// stay 0.
				if (nIndex2 > 0 && wsID.Length > (nIndex2 + 1))
				{
					string wsVN = wsID.Substring(nIndex2 + 1);
					if (FileUtil.IsNumeric(wsVN))
					{
						wdocVersion = (long)Convert.ChangeType(wsVN, typeof(long));
					}

					string wsND = wsID.Substring(nIndex + 1, nIndex2 - nIndex - 1); 
					if(FileUtil.IsNumeric(wsND))
					{
						wnDocNum = (long)Convert.ChangeType(wsND, typeof(long));
					}
				}
			}

			if (!String.IsNullOrEmpty(wsDatabase))
			{
				if (String.IsNullOrEmpty(wObj.Database))
				{
					wObj.Database = wsDatabase;
				}

				if (wnDocNum > 0 && wdocVersion > 0)
				{
					var wDoc = wObj as IWDocument;
					if ((!(wObj is IWDocument)) && null == wDoc)
					{
						wDoc = new WDocument();
					}
					wDoc.Database = wsDatabase;
					wDoc.ID = wsID;
					wDoc.VersionNumber = wdocVersion;
					wDoc.DocNum = wnDocNum;
					wObj = wDoc;
				}
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Returns null when there is no '!' past index 0; otherwise a WDocument when the doc
		/// number is above zero, even with version 0.
		/// </summary>
		static public IWObject GetPartialObjectInfoFromID(string docID)
		{
			if (string.IsNullOrEmpty(docID))
				return null;

			Log.TraceEnter();

			IWObject wObject = null;

			// Database!DocNum.VersionNumber
			string wsDatabaseName = "";
			long wdocVersion = 0;
			long wDocNum = 0;

			int nIndex = docID.IndexOf('!');
			if (nIndex > 0)
			{
				wsDatabaseName = docID.Substring(0, nIndex);

				int nIndex2 = docID.IndexOf('.', nIndex);
				if (nIndex2 > 0 && docID.Length > (nIndex2 + 1))
				{
					string wsVN = docID.Substring(nIndex2 + 1);
					if (FileUtil.IsNumeric(wsVN))
					{
						wdocVersion = (long)Convert.ChangeType(wsVN, typeof(long));
					}

					string wDocNumStr = docID.Substring(nIndex + 1, nIndex2 - nIndex - 1);
					if(FileUtil.IsNumeric(wDocNumStr))
					{
						wDocNum = (long)Convert.ChangeType(wDocNumStr, typeof(long));
					}
				}
			}

			if (!string.IsNullOrEmpty(wsDatabaseName))
			{
				if (wDocNum == 0) //Checkout temp location!Database.NRTEMPLATENAME
				{
					wObject = new WObject(wsDatabaseName, docID);
				}
				else
				{
					var wDoc = new WDocument();
					wDoc.Database = wsDatabaseName;
					wDoc.ID = docID;
					wDoc.VersionNumber = wdocVersion;
					wDoc.DocNum = wDocNum;
					wObject = wDoc;
				}
			}

			Log.TraceExit();
			return wObject;
		}

		/// <summary>
		/// Gets the selected objects (for the specified context item name) of the specified command.
		/// </summary>
		/// <param name="wCmd">The command reference.</param>
		/// <param name="sContextItems">The specified context item name.</param>
		/// <returns>The selected IWObjects.</returns>
		/// <remarks>
		/// It tries to convert the context items [represented by an ArrayList or an object] to weldaVo objects [IWObjects or IWObject].
		/// </remarks>
		static public IWObjects GetSelectedObjects(IWCommand wCmd, string sContextItems)
		{
			Log.TraceEnter();

			// A null command or empty name throws, whereas a missing context item only returns
			// null.
			if (null == wCmd || string.IsNullOrEmpty(sContextItems))
				throw new ArgumentNullException("IWContextItems");

			object contextItems = wCmd.ContextItems?.ObjectByName(sContextItems);
			if (null == contextItems)
			{
				Log.TraceExit("missing context item: " + sContextItems + ".");
				return null;
			}
			
			IWObjects wObjs = contextItems as IWObjects;
			if (wObjs != null)
			{
				Log.TraceExit();
				return wObjs;
			}

			IWObject wObj = contextItems as IWObject;
			if (wObj != null)
			{
				wObjs = new WObjects();
				wObjs.AddItem(wObj);
			}

			if (null == wObjs)
			{
				// List items that are neither IWObject nor string are skipped, and string IDs that
				// do not parse add nothing.
				var list = contextItems as ArrayList;
				if (list != null)
				{
					foreach (var item in list)
					{
						if (item is IWObject)
						{
							if (null == wObjs)
							{
								wObjs = new WObjects();
							}
							wObjs.AddItem(item as IWObject);
						}
						else if (item is string)
						{
							AddObjectFromID(ref wObjs, item as string);
						}
					}
				}
				else
				{
					string sourceId = contextItems as string;
					if (!String.IsNullOrEmpty(sourceId))
					{
						AddObjectFromID(ref wObjs, sourceId);
					}
				}
			}
			
			Log.TraceExit();
			return wObjs;
		}

		static void AddObjectFromID(ref IWObjects wObjs, string id)
		{
			var item = GetPartialObjectInfoFromID(id);
			if (item != null)
			{
				if (null == wObjs)
				{
					wObjs = new WObjects();
				}
				wObjs.AddItem(item);
			}
		}
	}
}
