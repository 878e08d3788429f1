/*
 * Uploads to and downloads from Alibaba Cloud OSS with temporary credentials fetched from the
 * ossConfig API. Initialized builds the shared static client, the bucket name and the public URL
 * prefix, starts a background upload thread, and schedules itself to run again when the
 * credentials expire. The Rx methods put or get an object on a thread-pool thread and deliver the
 * result on Unity's main thread. PutObjectFromBytes and PutObjectFromFile instead return the URL
 * at once and leave the upload to the queue, which the thread drains with up to three attempts per
 * item. No upload or download can run until the config response has arrived.
 */
using System;
using UnityEngine;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using BELREDOR.Misc;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using BELREDOR.Net.Json;
using BELREDOR.Net.Http;
using UnityEngine.Events;
using UniRx;
using BestHTTP;

namespace BELREDOR.Service
{
    public class OssServices
    {
        /// <summary>
        /// Set by Initialized and cleared by Dispose; the upload thread and the Rx worker threads
        /// both use it.
        /// </summary>
        static OssClient client;
        static string bucketName;
        /// <summary>
        /// Created by the first enqueue or by InitUploadQueue, and set back to null by
        /// CloseUploadQueue.
        /// </summary>
        static Queue<UploadItem> uploadQueue;

        static Thread thread;
        /// <summary>
        /// Read by the upload thread on each loop; false ends that thread.
        /// </summary>
        static bool isRuning = false;
        // Set when an item is queued or the queue closes; the upload thread waits on it while the
        // queue is empty, and looks at isRuning at least every 100 ms.
        static readonly AutoResetEvent queued = new AutoResetEvent(false);
        // Guards uploadQueue, which the main thread fills and the upload thread empties.
        static readonly object queueLock = new object();

        public static void Initialized(UnityAction<string> errorCallback = null)
        {
            HttpHelper.SendRequest<OSSModel>(Config.Url(Config.API.ossConfig), (jsonModel) =>
            {
                OSSModel model = jsonModel.result;
                if (model != null)
                {
                    UrlPrefix = model.endpoint.Insert(7, model.oss_bucket + ".") + "/";
                    client = new OssClient(model.endpoint, model.access_key_id, model.access_key_secret, model.security_token);
                    bucketName = model.oss_bucket;
                    // Started only after the client exists, since the thread uploads with it.
                    InitUploadQueue();
                    TimeTask(model.expiration);
                }
                else errorCallback?.Invoke("Data is Null");
            }
            , (error) =>
            {
                errorCallback?.Invoke(error);
            });
        }

        private static void TimeTask(string expTime)
        {
            var expDate = System.DateTime.Parse(expTime);
            System.TimeSpan ts1 = new System.TimeSpan(expDate.Ticks);
            var currDate = System.DateTime.UtcNow;
            System.TimeSpan ts2 = new System.TimeSpan(currDate.Ticks);
            System.TimeSpan ts3 = new System.TimeSpan(8, 0, 0);//加8小时，转成本地时间
            // The delay is the absolute value of expiry minus UtcNow minus 8 h: an expiry parsed
            // as 12:00 with UtcNow at 03:00 gives 9 h minus 8 h, so 1 h. Duration turns a negative
            // result positive, so an expiry already 1 h past also waits 1 h.
            System.TimeSpan ts4 = ts1.Subtract(ts2).Subtract(ts3).Duration();
            // When the timer fires, queued uploads not yet sent are discarded, the client is
            // dropped, and the config is fetched again with no error callback.
            Observable.Timer(ts4).Subscribe(_ =>
            {
                Dispose();
                Initialized();
            });
        }

        /// <summary>
        /// Items still queued are dropped, and later uploads need Initialized to succeed again
        /// before a client exists.
        /// </summary>
        public static void Dispose()
        {
            CloseUploadQueue();
            if (client != null)client = null;
        }

        /// <summary>
        /// The bucket URL ending in '/', built by Initialized; keys are appended to it directly.
        /// </summary>
        static string UrlPrefix = null;

        /// <summary>
        /// The url of an object of the storage; null until Initialized has had the settings.
        /// </summary>
        public static string ObjectUrl(string key)
        {
            return UrlPrefix == null ? null : UrlPrefix + key;
        }

        /// <summary>
        /// Runs PutObject on a thread-pool thread through Observable.Start. AsyncSubject passes on
        /// only its last value when it completes, and ObserveOnMainThread delivers that value on
        /// Unity's main thread. With no client, a config fetch is started and the caller gets a
        /// NullReferenceException at once; a later call can succeed after the fetch finishes.
        /// </summary>
        public static IObservable<string> RxPutObjectFromStreamInThread(string key, Stream stream)
        {
            var subject = new AsyncSubject<string>();
            Observable.Start(() =>
            {
                if (client == null)
                {
                    Initialized(null);
                    subject.OnError(new System.NullReferenceException());
                }
                else
                {
                    try
                    {
                        client.PutObject(bucketName, key, stream);
                        subject.OnNext(UrlPrefix + key);
                    }
                    catch (System.Exception e)
                    {
                        subject.OnError(e);
                    }
                }
                // After OnError the subject has already stopped, so this OnCompleted takes effect
                // only on the success path.
                subject.OnCompleted();
            }).Subscribe();
            return subject.ObserveOnMainThread();
        }

        /// <summary>
        /// Observable.Create defers the work, so each subscription makes its own key and stream and
        /// uploads again. The returned disposable does nothing, so unsubscribing does not stop an
        /// upload; only the URL or the error is passed on, not the inner completion.
        /// </summary>
        public static IObservable<string> RxPutObjectFromBytesInThread(byte[] datas, string extension = ".png")
        {
            return Observable.Create<string>(observer =>
            {
                string key = NewUploadKey(extension);
                MemoryStream stream = new MemoryStream(datas);
                RxPutObjectFromStreamInThread(key, stream).Subscribe(url =>
                {
                    observer.OnNext(url);
                }
                , error =>
                {
                    observer.OnError(error);
                });
                return Disposable.Create(() =>
                {

                });
            });
        }

        /// <summary>
        /// Uploads straight from the file path, with a key built from the file's extension; results
        /// reach the caller as in RxPutObjectFromStreamInThread.
        /// </summary>
        public static IObservable<string> RxPutObjectFromFileInThread(string filePath)
        {
            var subject = new AsyncSubject<string>();
            Observable.Start(() =>
            {
                string extension = System.IO.Path.GetExtension(filePath);
                string key = NewUploadKey(extension);
                try
                {
                    client.PutObject(bucketName, key, filePath);
                    subject.OnNext(UrlPrefix + key);
                }
                catch (OssException aex)
                {
                    subject.OnError(aex);
                }
                catch (System.Exception e)
                {
                    subject.OnError(e);
                }
                subject.OnCompleted();
            }).Subscribe();
            return subject.ObserveOnMainThread();
        }

        public static IObservable<Unit> RxDownloadInThread(string url, string savePath)
        {
            var subject = new AsyncSubject<Unit>();
            Observable.Start(() =>
            {
                // URLs of this storage hold this host suffix followed by the object name: for
                // .../B.E.aliyuncs.com/uploads/a.png the name is uploads/a.png. It is read from
                // the configured bucket whatever bucket the URL names.
                var headKey = ".aliyuncs.com/";
                if (url.Contains(headKey))
                {
                    int startIndex = url.IndexOf(headKey) + headKey.Length;
                    string objectName = url.Substring(startIndex);
                    try
                    {
                        var obj = client.GetObject(bucketName, objectName);
                        using (var requestStream = obj.Content)
                        {
                            byte[] buffer = new byte[1024 * 4];
                            // Used first as the read count, equal to the 4 KB buffer size; a Read
                            // that returns 0 marks the end of the stream.
                            int bytesRead = 4096;
                            using (Stream file = File.Open(savePath, FileMode.Create))
                            {
                                bytesRead = requestStream.Read(buffer, 0, bytesRead);
                                // stop when end of file is reached
                                while (bytesRead != 0)
                                {
                                    file.Write(buffer, 0, bytesRead);
                                    bytesRead = requestStream.Read(buffer, 0, bytesRead);
                                }
                            }
                        }
                        subject.OnNext(Unit.Default);
                    }
                    catch (OssException e) { subject.OnError(e); }
                    catch (System.Exception e) { subject.OnError(e); }
                    subject.OnCompleted();
                }
                else
                {
                    // Other URLs go through HttpHelper, whose result or error is passed on to the
                    // same subject.
                    HttpHelper.DownloadFleAsObservable(url, savePath)
                       .Subscribe(a =>
                       {
                           subject.OnNext(a);
                           subject.OnCompleted();
                       }, error =>
                       {
                           subject.OnError(error);
                       });
                }
            }).Subscribe();
            return subject.ObserveOnMainThread();
        }

        /// <summary>
        /// The extension checks are exact and case-sensitive, so .PNG falls into others/. Example:
        /// .jpg gives uploads/, then today's local date as yyyy-MM-dd, then /, then a new GUID and
        /// .jpg.
        /// </summary>
        static string NewUploadKey(string extension)
        {
            string folder;
            if (extension.Equals(".png") || extension.Equals(".jpg") || extension.Equals(".jpeg"))
                folder = "uploads/";
            else if (extension.Equals(".mp4") || extension.Equals(".mov"))
                folder = "videos/";
            else
                folder = "others/";
            return folder + System.DateTime.Today.ToString("yyyy-MM-dd") + "/" + System.Guid.NewGuid().ToString() + extension;
        }

        /// <summary>
        /// A struct, so a dequeued item is a copy; its raised errorCount survives only because that
        /// copy is enqueued again.
        /// </summary>
        struct UploadItem
        {
            public string key;
            public Stream stream;
            public int errorCount;

            public UploadItem(string key, Stream stream)
            {
                this.key = key;
                this.stream = stream;
                this.errorCount = 0;
            }
        }

        /// <summary>
        /// Starts a new thread on every call and keeps any queue that already exists, so items
        /// queued before the client existed are uploaded once it does.
        /// </summary>
        static void InitUploadQueue()
        {
            if (uploadQueue == null)
                uploadQueue = new Queue<UploadItem>();
            thread = new Thread(Upload);
            thread.IsBackground = true;

            isRuning = true;
            thread.Start();
        }

        static void CloseUploadQueue()
        {
            isRuning = false;
            // Wakes the upload thread, which sees isRuning false and ends; Join waits for an upload in progress.
            queued.Set();
            if (thread != null) { thread.Join(); thread = null; }
            if (uploadQueue != null) { uploadQueue.Clear(); uploadQueue = null; }
        }

        static void Upload()
        {
            while (isRuning)
            {
                //如果队列中有数据，发送网络请求上传文件至oss;
                UploadItem item = default(UploadItem);
                bool hasItem;
                // Only the dequeue runs under the lock; the upload runs outside it, so callers can
                // enqueue meanwhile.
                lock (queueLock)
                {
                    hasItem = uploadQueue.Count > 0;
                    if (hasItem)
                    {
                        item = uploadQueue.Dequeue();
                    }
                }
                if (hasItem)
                {
                    try
                    {
                        client.PutObject(bucketName, item.key, item.stream);
                    }
                    catch (OssException ex)
                    {
                        // Three attempts in all: errorCount 1 and 2 put the item back at the end
                        // of the queue, and 3 drops it after logging.
                        if (++item.errorCount < 3)
                        {
                            lock (queueLock) uploadQueue.Enqueue(item);
                        }
                        Debug.LogError("Upload Error : " + ex.Message);
                    }
                    catch (System.Exception e)
                    {
                        // Same three-attempt rule as for OssException.
                        if (++item.errorCount < 3)
                        {
                            lock (queueLock) uploadQueue.Enqueue(item);
                        }
                        Debug.LogError(e.Message);
                    }
                }
                else queued.WaitOne(100);
            }
        }

        /// <summary>
        /// Returns the URL before the upload has run; the object is there only once the queue
        /// thread has put it, and never if all three attempts fail. Before Initialized, UrlPrefix
        /// is null, and string concatenation then yields just the key.
        /// </summary>
        public static string PutObjectFromBytes(byte[] datas, string extension = ".png")
        {
            string key = NewUploadKey(extension);
            MemoryStream stream = new MemoryStream(datas);
            UploadItem item = new UploadItem(key, stream);
            lock (queueLock)
            {
                if (uploadQueue == null)
                    uploadQueue = new Queue<UploadItem>();
                uploadQueue.Enqueue(item);
            }
            // Wakes the upload thread now rather than after its wait runs out.
            queued.Set();
            return UrlPrefix + key;
        }

        /// <summary>
        /// Reads the whole file into memory and queues it like PutObjectFromBytes, keeping its
        /// extension; a missing file gives null and queues nothing.
        /// </summary>
        public static string PutObjectFromFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                byte[] buffer = new byte[1024];
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                }
                return PutObjectFromBytes(buffer, Path.GetExtension(filePath));
            }
            return null;
        }
    }
}
