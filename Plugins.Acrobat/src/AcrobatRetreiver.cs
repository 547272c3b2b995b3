namespace Plugins.Acrobat
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
    using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

    /// <summary>
    /// The adobe retriever.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.NotCache)]
    public class AcrobatRetreiver : DocumentRetreiverBase
    {
        /// <summary>
        /// Checks whether the application is the one handled by this retriever.
        /// </summary>
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.GetProcess(), "Acrobat", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool _functionAvailable = true;

        private string _lastFileName;

        private DocumentInfo _lastDocumentInfo;

        /// <summary>
        /// Gets document info for the active document, reused while the file name stays the same.
        /// </summary>
        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            if (!this._functionAvailable)
            {
                return null;
            }

            if (this._lastFileName != application.GetFileName())
            {
                // Get the information about active document
               this._lastDocumentInfo = this.GetAcrobatInformation();
            }

            // Remember checked file.
            this._lastFileName = application.GetFileName();
            return this._lastDocumentInfo;
        }

        /// <summary>
        /// The get adobe reader information.
        /// </summary>
        private DocumentInfo GetAcrobatInformation()
        {
            object acroApp = null;

            object acroAVDoc = null;

            object pdDoc = null;

            object cosDoc = null;

            object headerObj = null;

            try
            {
                acroApp = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));

                acroAVDoc = Run(acroApp, "GetActiveDoc", System.Reflection.BindingFlags.InvokeMethod, null);

                pdDoc = Run(acroAVDoc, "GetPDDoc", System.Reflection.BindingFlags.InvokeMethod, null);

                cosDoc = Run(pdDoc, "GetCosDoc", System.Reflection.BindingFlags.InvokeMethod, null);

                headerObj = Run(cosDoc, "GetHeader", System.Reflection.BindingFlags.GetProperty, null);

                if (headerObj != null)
                {
                    var header = headerObj.ToString();

                    if (header.Contains("PDF"))
                    {
                        header = string.Concat(header.Substring(1, 1), ".", header.Substring(2));

                        header = header.Replace('/', '\\');

                        DocumentInfo acrobatDocumentInfo = new DocumentInfo();

                        acrobatDocumentInfo.PathRoot = Path.GetPathRoot(header);
                        acrobatDocumentInfo.FileName = header;
                        acrobatDocumentInfo.Project = "TODO Acrobat";
                        return acrobatDocumentInfo;
                    }
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Debug.WriteLine(exception);
                this._functionAvailable = false;
            }
            finally
            {
                if (cosDoc != null)
                {
                    Marshal.ReleaseComObject(cosDoc);
                }

                if (pdDoc != null)
                {
                    Marshal.ReleaseComObject(pdDoc);
                }

                if (acroAVDoc != null)
                {
                    Marshal.ReleaseComObject(acroAVDoc);
                }

                if (acroApp != null)
                {
                    Marshal.ReleaseComObject(acroApp);
                }
            }

            return null;
        }

        /// <summary>
        /// Invokes a member on a late-bound object.
        /// </summary>
        /// <param name="obj">Object to work with.</param>
        /// <param name="methodName">Name of method to be invoked on.</param>
        /// <param name="invoke">Type of invoke to be called.</param>
        /// <param name="args">Array of arguments to be sent.</param>
        private static object Run(object obj, string methodName, System.Reflection.BindingFlags invoke, params object[] args)
        {
            return obj.GetType().InvokeMember(methodName, invoke, null, obj, args);
        }
    }
}
