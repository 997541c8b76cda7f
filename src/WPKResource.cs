/*
 * Runs a background state machine for one package id that polls the database, and either
 * downloads, extracts and converts a package to bitmaps or converts images to binary, compresses
 * and uploads them. One loop thread reads Status each pass and calls the matching handler, and the
 * handler either moves Status on or leaves it unchanged so the step is retried. Status, the
 * pending flags and WaitingTime are shared between the loop and outside callers such as Save. A
 * failed step records its code in ProcessStatus and waits 30 s before running again. Most steps
 * raise UpdateStatus when they finish.
 */
#region "Usings"

using System;
using System.Data;
using System.IO;
using System.Threading;

using WSI.CommonA;
using WSI.Common;

using Log = Wigos.Logger.Log;

#endregion

namespace WPKTools
{
    public class WPKResource
    {
        #region "Enums"

        /// <summary>
        /// Result of the most recent step. Each step resets it to OK when it starts and sets its
        /// own code on failure, so it reflects only the current or last attempt.
        /// </summary>
        public enum ProcessStatusCode
        {
            OK,
            DOWNLOAD_ERROR,
            EXTRACT_ERROR,
            COMPRESS_ERROR,
            UPLOAD_ERROR,
            TOBIN_ERROR,
            TOBMP_ERROR,
            CHECK_PACKAGE_ERROR
        }

        /// <summary>
        /// Each value selects the handler that WPKResourceManager runs on its next pass.
        /// </summary>
        public enum WPKResourceStatus
        {
            READY, INIT, DOWNLOADING, UPLOADING, COMPRESSING, EXTRACTING, IMAGE_TO_BIN, IMAGE_TO_BMP
        }

        #endregion

        #region "Constants"

        /// <summary>
        /// Marks an unset Id. Ready also treats a Model whose Id equals this value as not ready.
        /// </summary>
        private const int DEFAULT_ID = -1;

        /// <summary>
        /// Delay in milliseconds between loop passes. It is restored before every dispatch, so a
        /// longer wait set by a handler lasts for one pass only.
        /// </summary>
        private const int DEFAULT_WAIT_TIME = 100;

        /// <summary>
        /// Polling delay in READY while the stored signature is empty or unchanged.
        /// </summary>
        private const int READY_WAIT_TIME = 5 * 1000;

        /// <summary>
        /// Delay before a failed step runs again. Status is left unchanged on failure, so the same
        /// step repeats after this wait.
        /// </summary>
        private const int ERROR_WAIT_TIME = 30 * 1000;

        #endregion

        #region "Events"

        /// <summary>
        /// Raised on the loop thread after download, upload, extract and both image conversions,
        /// whether they succeed or fail. Handlers therefore run on that background thread.
        /// </summary>
        public event EventHandler UpdateStatus;

        #endregion

        #region "Properties"

        internal Thread m_thread { get; set; }

        internal WPKTool m_tool { get; set; }

        public WPKResourceStatus Status { get; set; }

        public int Id { get; set; }

        public WPKResourceModel Model { get; set; }

        public Boolean Downloading { get; set; }

        public Boolean Uploading { get; set; }

        public Boolean Compressing { get; set; }

        public Boolean Extracting { get; set; }

        public int WaitingTime { get; set; }

        public Boolean ConvertingToBin { get; set; }

        public Boolean ConvertingToBmp { get; set; }

        /// <summary>
        /// Pending flags record which later steps a run still needs, and they count toward Working
        /// until their step finishes.
        /// </summary>
        public Boolean PendingExtract { get; set; }

        public Boolean PendingUpload { get; set; }

        public Boolean PendingConvertToBmp { get; set; }

        public Boolean GetBinaryDataColumn { get; set; }

        public ProcessStatusCode ProcessStatus { get; set; }

        public String TempWPKDirectory { get; set; }

        public String[] FilteredElements { get; set; }

        public String WorkingFolder
        {
            get
            {
                // Resolved against the current directory on every read. InitializeResource deletes
                // and recreates this whole folder.
                return Path.Combine(Directory.GetCurrentDirectory(), "WPKPackages");
            }
        }

        public String ExtractFolder
        {
            get
            {
                // Reading this creates the Tool if needed, using the current Id.
                return Path.Combine(WorkingFolder, Tool.FolderName);
            }
        }


        /// <summary>
        /// Created on first read as a background thread running WPKResourceManager, so it does not
        /// keep the process alive. Only the int constructor starts it.
        /// </summary>
        public Thread MainThread
        {
            get
            {
                if (m_thread == null)
                {
                    m_thread = new Thread(this.WPKResourceManager) { IsBackground = true };
                }
                return m_thread;
            }
            set
            {
                m_thread = value;
            }
        }

        /// <summary>
        /// Created on first read with the Id at that moment, so Id must be set before the first
        /// read; otherwise the tool is built with -1.
        /// </summary>
        public WPKTool Tool
        {
            get
            {
                if (m_tool == null)
                {
                    m_tool = new WPKTool(Id);
                }
                return m_tool;
            }
            set
            {
                m_tool = value;
            }
        }

        /// <summary>
        /// True while any step runs or any pending step is still queued.
        /// </summary>
        public Boolean Working
        {
            get
            {
                return Downloading || Uploading || Compressing || Extracting || ConvertingToBin || ConvertingToBmp ||
                       PendingExtract || PendingUpload || PendingConvertToBmp;
            }
        }

        public Boolean Ready
        {
            get
            {
                return !Working && Model != null && Model.Id != DEFAULT_ID;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the resource at READY with Id -1 and no started thread.
        /// </summary>
        public WPKResource()
        {
            Initialize();
        }

        /// <summary>
        /// Resets all state, sets Id and Status INIT, then starts the loop. The first pass, after
        /// 100 ms, runs InitializeResource.
        /// </summary>
        public WPKResource(int WPKId)
        {
            Initialize();
            this.Id = WPKId;

            // INIT DATA...
            Init();

            // INIT THREAD...
            MainThread.Start();
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Init definitions
        /// </summary>
        public void Init()
        {
            this.Status = WPKResourceStatus.INIT;
        }

        /// <summary>
        /// Queues the save path IMAGE_TO_BIN, COMPRESSING, UPLOADING, READY, and PendingUpload
        /// makes compression continue on to the upload. Status is written from the calling thread
        /// and picked up by the loop on its next pass.
        /// </summary>
        public void Save()
        {
            this.Status = WPKResourceStatus.IMAGE_TO_BIN;
            this.PendingUpload = true;
        }

        /// <summary>
        /// Loops forever on the background thread. Each pass sleeps, restores the default delay,
        /// then runs the handler for the current Status.
        /// </summary>
        public void WPKResourceManager()
        {
            while (true)
            {
                Thread.Sleep(this.WaitingTime);
                this.WaitingTime = DEFAULT_WAIT_TIME;

                switch (this.Status)
                {
                    case WPKResourceStatus.READY:
                        CheckPackage();
                        break;
                    case WPKResourceStatus.INIT:
                        InitializeResource();
                        break;
                    case WPKResourceStatus.DOWNLOADING:
                        DownloadResource();
                        break;
                    case WPKResourceStatus.UPLOADING:
                        UploadResource();
                        break;
                    case WPKResourceStatus.COMPRESSING:
                        CompressResource();
                        break;
                    case WPKResourceStatus.EXTRACTING:
                        ExtractResource();
                        break;
                    case WPKResourceStatus.IMAGE_TO_BIN:
                        ConvertImagesToBin();
                        break;
                    case WPKResourceStatus.IMAGE_TO_BMP:
                        ConvertImagesToBmp();
                        break;
                }

            } // while END
        }

        /// <summary>
        /// An empty stored signature, or one equal to Model.Signature, waits 5 s and checks again.
        /// A different signature reloads the package and restarts at INIT. If the load fails,
        /// Status stays READY, so the check repeats after 30 s.
        /// </summary>
        private void CheckPackage()
        {
            Int64 _id;
            String _signature;

            WPKResources.ReadWPKResourceIdAndSignature(this.Id, out _id, out _signature);
            if (String.IsNullOrEmpty(_signature))
            {
                this.WaitingTime = READY_WAIT_TIME;
            }
            else
            if (!String.IsNullOrEmpty(_signature) && _signature != Model.Signature)
            {
                WPKResourceModel _resource_model;
                if (!WPKResources.LoadWPK(this.Id, out _resource_model, false))
                {
                    this.WaitingTime = ERROR_WAIT_TIME;
                    this.ProcessStatus = ProcessStatusCode.CHECK_PACKAGE_ERROR;

                    return;
                }

                // Package 545 takes its Model from the download; any other id keeps the one loaded
                // here, so the next check sees the new signature.
                if (this.Id != 545)
                {
                    this.Model = _resource_model;
                }
                this.Status = WPKResourceStatus.INIT;
                this.WaitingTime = DEFAULT_WAIT_TIME;
            }
            else
            {
                this.WaitingTime = READY_WAIT_TIME;
            }
        }

        /// <summary>
        /// Resets status, flags, Model and delay to their defaults.
        /// </summary>
        private void Initialize()
        {
            this.Status = WPKResourceStatus.READY;
            this.Model = new WPKResourceModel();
            this.ProcessStatus = ProcessStatusCode.OK;
            this.Id = DEFAULT_ID;
            this.Downloading = false;
            this.Uploading = false;
            this.Compressing = false;
            this.Extracting = false;
            this.PendingExtract = false;
            this.PendingUpload = false;
            this.PendingConvertToBmp = false;
            this.WaitingTime = DEFAULT_WAIT_TIME;

            // In both constructors m_thread is still null here, so the getter creates a new,
            // unstarted thread, IsAlive is false and nothing is aborted.
            if (this.MainThread.IsAlive)
            {
                this.MainThread.Abort();
            }
        }

        /// <summary>
        /// Only id 545 goes through the download path. Any other id goes straight back to READY and
        /// keeps polling.
        /// </summary>
        private void InitializeResource()
        {
            if (this.Id != 545)
            {
                this.Status = WPKResourceStatus.READY;

                return;
            }

            // Wipes and recreates the working folder so the download starts from an empty folder.
            if (Directory.Exists(WorkingFolder))
            {
                Misc.DeleteDirectory(WorkingFolder);
            }

            // CREATE APPLICATION SUBFOLDERS...
            Directory.CreateDirectory(WorkingFolder);
            this.Tool.Unpack.m_bin_loaded = false;

            // Queues extraction and BMP conversion, giving the chain DOWNLOADING, EXTRACTING,
            // IMAGE_TO_BMP, READY.
            this.PendingExtract = true;
            this.PendingConvertToBmp = true;
            this.Status = WPKResourceStatus.DOWNLOADING;
            this.ProcessStatus = ProcessStatusCode.OK;
        }

        /// <summary>
        /// Fetches the package into WorkingFolder through the unpacker and keeps the temp directory
        /// it reports when that is not null. Afterwards Status goes to EXTRACTING when extraction
        /// is pending, otherwise to READY.
        /// </summary>
        private void DownloadResource()
        {
            try
            {
                // An early return still runs the finally block, which clears Downloading and
                // raises UpdateStatus.
                if (Downloading)
                {
                    return;
                }

                this.ProcessStatus = ProcessStatusCode.OK;
                this.Downloading = true;

                WPKResourceModel _res_model;
                // Model is replaced only on success. On a false result, Status stays DOWNLOADING, so
                // the download is retried after ERROR_WAIT_TIME.
                if (this.Tool.Unpack.GetWPKFromDBInternal(WorkingFolder, out _res_model))
                {
                    this.Model = _res_model;
                }
                else
                {
                    this.ProcessStatus = ProcessStatusCode.DOWNLOAD_ERROR;
                    this.WaitingTime = ERROR_WAIT_TIME;
                    return;
                }

                if (this.Tool.Unpack.TempWPKDirectory != null)
                {
                    this.TempWPKDirectory = this.Tool.Unpack.TempWPKDirectory;
                }


                this.Status = PendingExtract ? WPKResourceStatus.EXTRACTING : WPKResourceStatus.READY;
            }
            catch (Exception _ex)
            {
                // An exception leaves Status at DOWNLOADING, so the download is retried after 30
                // s, the same as a false result.
                this.ProcessStatus = ProcessStatusCode.DOWNLOAD_ERROR;
                this.WaitingTime = ERROR_WAIT_TIME;

                Log.Exception(_ex);
            }
            finally
            {

                this.Downloading = false;
                OnEvent(this.UpdateStatus);
            }
        }

        /// <summary>
        /// Saves the packed data through the packer and takes the Model it returns, then moves to
        /// READY. On a false result or an exception, Status stays UPLOADING and the upload runs
        /// again after 30 s.
        /// </summary>
        private void UploadResource()
        {
            try
            {
                if (Uploading)
                {
                    return;
                }

                this.ProcessStatus = ProcessStatusCode.OK;
                this.Uploading = true;

                WPKResourceModel _res_model;

                if (this.Tool.Pack.SaveWPKtoDB(out _res_model))
                {
                    this.Model = _res_model;

                    // RESOURCE READY...
                    this.Status = WPKResourceStatus.READY;
                }
                else
                {
                    this.ProcessStatus = ProcessStatusCode.UPLOAD_ERROR;
                    this.WaitingTime = ERROR_WAIT_TIME;
                }

            }
            catch (Exception _ex)
            {
                this.ProcessStatus = ProcessStatusCode.UPLOAD_ERROR;
                this.WaitingTime = ERROR_WAIT_TIME;

                Log.Exception(_ex);
            }
            finally
            {
                this.Uploading = false;
                // Cleared even on failure. The retry still happens because Status stays UPLOADING,
                // but Working no longer counts the upload as pending.
                this.PendingUpload = false;
                OnEvent(this.UpdateStatus);
            }

        }

        /// <summary>
        /// Chooses the package mode by comparing the stored signature with the Model's. A different
        /// signature gives Client and an equal one gives Full.
        /// </summary>
        private void CompressResource()
        {
            try
            {
                if (Compressing)
                {
                    return;
                }

                this.ProcessStatus = ProcessStatusCode.OK;
                this.Compressing = true;

                Int64 _id;
                String _signature;
                WPKBase.PackageMode _mode;

                WPKResources.ReadWPKResourceIdAndSignature(this.Id, out _id, out _signature);
                if (_signature != Model.Signature)
                {
                    _mode = WPKBase.PackageMode.Client;
                }
                else
                {
                    _mode = WPKBase.PackageMode.Full;
                }

                // Runs before the status change, so an exception here leaves Status at COMPRESSING
                // for a retry after 30 s. Without PendingUpload, the resource returns to READY
                // without uploading.
                this.Tool.Pack.CompressFiles(_mode);

                // NEXT STEP: RESOURCE UPLOADING...
                this.Status = PendingUpload ? WPKResourceStatus.UPLOADING : WPKResourceStatus.READY;

            }
            catch (Exception _ex)
            {
                this.ProcessStatus = ProcessStatusCode.COMPRESS_ERROR;
                this.WaitingTime = ERROR_WAIT_TIME;

                Log.Exception(_ex);
            }
            finally
            {
                this.Compressing = false;
            }

        }

        /// <summary>
        /// Extracts the downloaded package inside WorkingFolder, then moves to IMAGE_TO_BMP if that
        /// conversion is pending, otherwise to READY.
        /// </summary>
        private void ExtractResource()
        {
            try
            {
                if (Extracting)
                {
                    return;
                }

                this.ProcessStatus = ProcessStatusCode.OK;
                this.Extracting = true;

                Tool.Unpack.ExtractFileFromLocal(WorkingFolder);

                // NEXT STEP: CONVERT TO BMP...
                this.Status = this.PendingConvertToBmp ? WPKResourceStatus.IMAGE_TO_BMP : WPKResourceStatus.READY;

            }
            catch (Exception _ex)
            {
                this.ProcessStatus = ProcessStatusCode.EXTRACT_ERROR;
                this.WaitingTime = ERROR_WAIT_TIME;

                Log.Exception(_ex);
            }
            finally
            {
                this.Extracting = false;
                // Cleared even when extraction fails. Status stays EXTRACTING, so the retry still
                // happens.
                this.PendingExtract = false;
                OnEvent(this.UpdateStatus);
            }


        }

        /// <summary>
        /// Final step of the download path. Converts the extracted images to BMP, passing
        /// FilteredElements as they are, then returns to READY.
        /// </summary>
        private void ConvertImagesToBmp()
        {
            try
            {
                if (ConvertingToBmp)
                {
                    return;
                }

                this.ProcessStatus = ProcessStatusCode.OK;
                this.ConvertingToBmp = true;

                Tool.Unpack.ConvertImagesToBmp(FilteredElements);

                // RESOURCE READY...
                this.Status = WPKResourceStatus.READY;

            }
            catch (Exception _ex)
            {
                this.ProcessStatus = ProcessStatusCode.TOBMP_ERROR;
                this.WaitingTime = ERROR_WAIT_TIME;

                Log.Exception(_ex);
            }
            finally
            {
                this.ConvertingToBmp = false;
                this.PendingConvertToBmp = false;
                OnEvent(this.UpdateStatus);
            }
        }

        /// <summary>
        /// First step of the save path started by Save. On success it always moves to COMPRESSING,
        /// and on failure it stays at IMAGE_TO_BIN and retries after 30 s.
        /// </summary>
        private void ConvertImagesToBin()
        {
            try
            {
                if (ConvertingToBin)
                {
                    return;
                }

                this.ProcessStatus = ProcessStatusCode.OK;
                this.ConvertingToBin = true;

                Tool.Pack.TempDirectory = null;
                Tool.Pack.ConvertImagesToBin();

                // NEXT STEP: RESOURCE COMPRESSION...
                this.Status = WPKResourceStatus.COMPRESSING;

            }
            catch (Exception _ex)
            {
                this.ProcessStatus = ProcessStatusCode.TOBIN_ERROR;
                this.WaitingTime = ERROR_WAIT_TIME;

                Log.Exception(_ex);
            }
            finally
            {
                this.ConvertingToBin = false;
                OnEvent(this.UpdateStatus);
            }
        }

        /// <summary>
        /// Invokes the handler synchronously with this resource as sender. A null handler means no
        /// subscribers and is skipped.
        /// </summary>
        public virtual void OnEvent(EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
