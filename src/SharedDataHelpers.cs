using System;
using System.Collections;
using System.Data;

using Sage.AOF;

namespace Sage.Windows.Forms.CRE.Shared
{
    public class SharedDataHelpers
    {
        #region PersistDataTable

        /// <summary>
        /// Sends the named DataSet from the working set to the update command. It does nothing when
        /// the working set, the ServiceProxy entry or the DataSet is missing.
        /// </summary>
        public static void PersistDataTable(WorkingSet ws, string sDataSetName, string sDataUpdateCommand, string sDataTableName)
        {
            if (ws != null)
            {
                if (ws.Contains("ServiceProxy"))
                {
                    ServiceProxy svcProxy = (ServiceProxy)ws.GetValue("ServiceProxy");
                    if (svcProxy != null)
                    {
                        if (ws.Contains(sDataSetName))
                        {
                            DataSet ds = (DataSet)ws.GetValue(sDataSetName);
                            if (ds != null)
                            {
                                // After having added/edited a row, can't call Update for
                                // that row until the row is ended (see 'Updating' in comments for
                                // doc on the DataRow class for more information.
                                if (sDataTableName != null && sDataTableName.Length > 0 &&
                                    ds.Tables.Contains(sDataTableName) && ds.Tables[sDataTableName].Rows.Count == 1)
                                {
                                    ds.Tables[sDataTableName].Rows[0].EndEdit();
                                }

                                // Send the data set to the update command.
                                Hashtable dsToUpdate = new Hashtable();
                                dsToUpdate[sDataSetName] = ds;
                                try
                                {
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                    svcProxy.Execute(sDataUpdateCommand, dsToUpdate);
                                }
                                catch (Exception ex)
                                {
                                    // The proxy has already reported any handled errors. Only
                                    // errors it rethrows reach this message box.
                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                }
                                finally
                                {
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion // PersistDataTable

        #region RetrieveDataTable

        /// <summary>
        /// Returns the table from the working set if it is already cached. Otherwise it fetches
        /// through the stored ServiceProxy and caches the result. It returns null on missing inputs
        /// or when the service returns nothing.
        /// </summary>
        public static DataTable RetrieveDataTable(WorkingSet ws, string sDataSetName, string sDataSetRetrievalCommand, string sDataTableName)
        {
            DataTable dtFindMe = null;

            bool bValidDataSetName = (sDataSetName != null && sDataSetName.Length > 0);
            bool bValidDataTableName = (sDataTableName != null && sDataTableName.Length > 0);

            // A table name is required. The data set name is optional and decides whether the
            // table is stored standalone or inside a data set.
            if (ws == null || !(bValidDataTableName))
            {
                return dtFindMe;
            }

            DataSet ds = null;
            // Check to see if they already have this data set instantiated. Also check to
            // see if requested table is already initialized, and if it is, use it.
            if (bValidDataSetName && ws.Contains(sDataSetName))
            {
                ds = (DataSet)ws.GetValue(sDataSetName);
                // When the cached data set lacks the table, ds is kept and sent as input, so the
                // service can add the table to it. A null cached set is fetched again.
                if (ds != null && ds.Tables.Contains(sDataTableName))
                {
                    return ds.Tables[sDataTableName];
                }
            }
            else if (!bValidDataSetName && ws.Contains(sDataTableName))
            {
                return (DataTable)ws.GetValue(sDataTableName);
            }

            // Not already retrieved, so look for valid svc proxy with valid cmd string, and
            // retrieve from DB if we can.
            if (sDataSetRetrievalCommand != null && sDataSetRetrievalCommand.Length > 0 && ws.Contains("ServiceProxy"))
            {
                Hashtable hashInputParam = new Hashtable();
                if (ds != null)
                    hashInputParam.Add(sDataSetName, ds);

                ServiceProxy svcProxy = (ServiceProxy)ws.GetValue("ServiceProxy");
                if (svcProxy != null)
                {
                    // Output ds has same name as input ds, if we have input ds at all.
                    string[] outputParam = new string[] { bValidDataSetName ? sDataSetName : sDataTableName };
                    try
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                        // Fire svc cmd
                        Hashtable hashRet = svcProxy.ExecuteAndReturn(sDataSetRetrievalCommand, hashInputParam, outputParam);

                        if (hashRet == null || !hashRet.ContainsKey(outputParam[0]))
                            return null;

                        if (bValidDataSetName)
                        {
                            ds = (DataSet)hashRet[outputParam[0]]; 
                            // The returned set replaces the cached one even when it is null.
                            ws.SetValue(outputParam[0], ds);

                            if (ds != null)
                            {
                                // Null when the returned set does not contain the requested table.
                                dtFindMe = ds.Tables[sDataTableName];
                            }
                        }
                        else
                        {
                            // Requested just a table, not the whole ds to which the table belongs.
                            dtFindMe = (DataTable)hashRet[outputParam[0]];
                            ws.SetValue(outputParam[0], dtFindMe);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                }
            }
            return dtFindMe;
        }
        #endregion // RetrieveDataTable

        #region RetrieveDataSet
        /// <summary>
        /// Called by client to figure out if their dataset is already set. If not, will be null.
        /// Then client can retrieve from SQL cache using their set of input parameters.
        /// </summary>
        public static DataSet RetrieveDataSet(WorkingSet ws, string sDataSetName)
        {
            bool bValidDataSetName = (sDataSetName != null && sDataSetName.Length > 0);
            if (ws == null)
                return null;

            if (bValidDataSetName && ws.Contains(sDataSetName))
            {
                return (DataSet)ws.GetValue(sDataSetName);
            }

            return null;

        }
        #endregion // RetrieveDataSet
    }
}
