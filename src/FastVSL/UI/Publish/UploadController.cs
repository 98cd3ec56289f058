/*
 * Shows upload progress and upload errors for every tracked FileUploadStatus entry in the main
 * storage container. Awake subscribes this component, so the container calls ObjectWasAdded,
 * ObjectWasModified, ObjectWasRemoved and ObjectDidError as uploads start, advance, finish and
 * fail. _list holds one entry per upload key. The loader overlay opens when the first key arrives
 * and closes when the last key is removed. Error alerts are worded by the kind of sender.
 * Cancelling, from the loader or from an alert button, sends an UploadCancelingException back
 * through the same subscriber manager; the branches here either ignore it or do not match it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FastVSL.Core.Data;
using FastVSL.Models;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.Utils;
using FastVSL.UI.Alerts;
using FastVSL.Utils.UI;
using FastVSL.Utils.JsonApi;
using FastVSL.Vimeo;
using FastVSL.Wistia;
using FastVSL.Wistia.Models;
using JetBrains.Annotations;
using MiniJSON;
using UnityEngine;
using UnityEngine.Serialization;
using VimeoModels = FastVSL.Vimeo.Models;

namespace FastVSL.UI.Publish
{
    public class UploadController : MonoBehaviour, IContainerListener
    {
        /// <summary>
        /// Active uploads keyed by their string key. A count of zero means the loader is hidden,
        /// and ObjectWasAdded and ObjectWasRemoved use that count to show and hide it.
        /// </summary>
        private readonly List<KeyValuePair<string, FileUploadStatus>> _list =
            new List<KeyValuePair<string, FileUploadStatus>>();

        /// <summary>
        /// Becomes true once the loader's "Authorization" text has been swapped for the upload
        /// text. It is reset only when the list empties, so each batch of uploads swaps the text
        /// once.
        /// </summary>
        private bool _isLoadersTextInit;

        [SerializeField]
        [FormerlySerializedAs("loader")]
        private FullScreenProgressbarController _loader;

        /// <summary>
        /// Errors for other model types, and null errors, are dropped. The cancel raised by
        /// OnCancel has this controller as its sender, so it matches no branch below and produces
        /// no alert.
        /// </summary>
        public void ObjectDidError<TKey, TError>([UsedImplicitly] object sender, TKey key, TError error, Type type)
        {
            if (error == null)
            {
                return;
            }

            if (type != typeof(FileUploadStatus))
            {
                return;
            }

            var errorMessage = error.ToString();
            // Errors from the Wistia controller are shown as their ToString text.
            if (sender is WistiaController)
            {
                ShowAlert(errorMessage);
            }
            else if (sender is FastVSL.Wistia.FileUploader)
            {
                if (error is WebException)
                {
                    var webException = error as WebException;
                    // A web error with no response, or with an empty body, produces no alert. Only
                    // responses that carry content get parsed.
                    if (webException.Response != null && webException.Response.ContentLength > 0)
                    {
                        var response = webException.Response as HttpWebResponse;
                        // A 401 response gets a fixed message and its body is not read.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            ShowAlert("Authorization error");
                            Debug.LogException(webException);
                            return;
                        }

                        var serverStream = response.GetResponseStream();

// ReSharper disable once AssignNullToNotNullAttribute
                        using (var reader = new StreamReader(serverStream))
                        {
                            var body = reader.ReadToEnd();
                            // The body is parsed as JSON and mapped onto UploadErrorResponse. Its
                            // Error field is both logged with the status code and shown to the
                            // user.
                            var fields = Json.Deserialize(body) as IDictionary<string, object>;

                            var errorResponse = new UploadErrorResponse();
                            JsonApi.ParseAttributes(fields, errorResponse, typeof(UploadErrorResponse));

                            Debug.LogErrorFormat("{0}: {1}", response.StatusCode, errorResponse.Error);
                            ShowAlert(errorResponse.Error);
                        }
                    }
                }
                else if (error is Exception && !(error is UploadCancelingException))
                {
                    var exception = error as Exception;
                    ShowAlert(exception.Message);
                }
            }
            else if (sender is FastVSL.Vimeo.FileUploader)
            {
                // Errors from the Vimeo uploader that are not exceptions are ignored.
                var exception = error as Exception;
                if (exception == null)
                {
                    return;
                }
                ShowAlert(exception.Message);
            }
            else if (sender is VimeoContainer)
            {
                // For a Vimeo API error, the alert shows Error. The log line adds the code and
                // developer message, plus the link in parentheses when one is present.
                if (error is VimeoModels.ErrorResponse)
                {
                    var errorResponse = error as VimeoModels.ErrorResponse;
                    errorMessage = errorResponse.Error;
                    var description = "Vimeo error {0}: {1}" + (!string.IsNullOrEmpty(errorResponse.Link) ? " (" + errorResponse.Link + ")" : string.Empty);
                    Debug.Log(string.Format(description, errorResponse.ErrorCode, errorResponse.DeveloperMessage));
                }
                else if (!(error is UploadCancelingException))
                {
                    var exception = error as Exception;
                    // Errors that are not exceptions fall back to their ToString text.
                    errorMessage = exception != null ? exception.Message : error.ToString();
                }
                else
                {
                    // A cancel the user asked for is no error.
                    return;
                }
                ShowAlert(errorMessage);
            }
        }

        private void ShowAlert([NotNull] string message)
        {
            // The alert's first button calls OnCancel, so dismissing an upload error also cancels
            // the uploads.
            IAlertView alertView =
                Alert.Build(AlertType.Simple)
                .SetTitle("Uploading Error")
                .SetText(message)
                .SetFirstButtonCallback(OnCancel);

            // Display goes through TaskUtil.RunSafeInMainThread and is not called directly, so the
            // alert is shown from Unity's main thread.
            TaskUtil.RunSafeInMainThread(alertView.Display);
        }

        public void ObjectWasAdded<TKey, TValue>([UsedImplicitlyAttribute]object sender, TKey key,
            TValue value)
        {
            // Keys that are not strings are ignored. A value that is not a FileUploadStatus is
            // still stored, as null.
            var status = value as FileUploadStatus;
            var stringKey = key as string;
            if (stringKey == null)
            {
                return;
            }

            // Only the first upload opens the loader, with OnCancel as its cancel action and
            // authorization text. Later uploads are just appended.
            if (_list.Count == 0)
            {
                _loader.Show(true, OnCancel);
                _loader.SetTitle("Authorization");
                _loader.SetStatus("Authorization...");
            }
            _list.Add(new KeyValuePair<string, FileUploadStatus>(stringKey, status));
        }

        public void ObjectWasModified<TKey, TValue>([UsedImplicitlyAttribute]object sender, TKey key, TValue value)
        {
            var status = value as FileUploadStatus;
            var stringKey = key as string;
            if (stringKey == null)
            {
                return;
            }

            // The old entry is swapped for the new status. First throws InvalidOperationException
            // if the key was never added.
            KeyValuePair<string, FileUploadStatus> item = _list.First((KeyValuePair<string, FileUploadStatus> it) => string.Equals(it.Key, stringKey));
            _list.Remove(item);
            _list.Add(new KeyValuePair<string, FileUploadStatus>(stringKey, status));

            // The first progress update after authorization retitles the loader once for this
            // batch.
            if (!_isLoadersTextInit)
            {
                _isLoadersTextInit = true;
                _loader.SetTitle("Upload video");
                _loader.SetStatus("Uploading...");
            }

            // Progress is shown as the uploaded and total sizes, each made human-readable and
            // joined by " / ".
            _loader.SetProgress(new TextProgress(status.UploadedBytes.HumanReadableFileSize() + " / " +
                                                 status.TotalBytes.HumanReadableFileSize()));
        }

        public void ObjectWasRemoved<TKey>([UsedImplicitlyAttribute]object sender, TKey key, Type type)
        {
            var stringKey = key as string;
            if (stringKey == null)
            {
                return;
            }

            // Every entry with this key is removed. When none remain, the loader is hidden and the
            // title flag is cleared for the next batch.
            _list.RemoveAll(x => string.Equals(x.Key, stringKey));
            if (_list.Count == 0)
            {
                _loader.Show(false, null);
                _isLoadersTextInit = false;
            }
        }

        private void Awake()
        {
            // Paired with the unsubscribe in OnDestroy, so a destroyed controller no longer
            // receives upload callbacks.
            Configuration.MainStorage.SubscriberManager.Subscribe<FileUploadStatus>(this);
        }

        private void OnDestroy()
        {
            Configuration.MainStorage.SubscriberManager.Unsubcribe<FileUploadStatus>(this);
        }

        /// <summary>
        /// Broadcasts a cancel error with a null key to every FileUploadStatus subscriber. The
        /// uploaders decide for themselves which uploads to stop.
        /// </summary>
        private void OnCancel()
        {
            IContainer container = Configuration.MainStorage;
            container.SubscriberManager.ObjectDidError<string, UploadCancelingException>(this, null, new UploadCancelingException(), typeof(FileUploadStatus));
        }
    }
}
