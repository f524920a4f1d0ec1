/*
 * Collects commands in a queue and sends them as one JSON batch on a background task, with at most
 * one request in flight at a time. Commands called while a request runs wait in mQueued for the
 * next batch. Update polls the task: when it completes, FinishBatch pairs each decoded result with
 * its command by position, raises ResultReceived and calls the command's Execute, then Update
 * sends anything queued meanwhile. If the request faults, ConnectionFailed fires once and every
 * in-flight and queued command gets a failed result. Results only arrive through Update or
 * SendBatchIfNeeded, so one of them must be called regularly.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using UnityEngine;
using Valleza.Server.Data;

namespace Valleza.Server
{
    // Sends the commands called in one frame as one batch: POST <ServerUri>/Commands {"AccountId", "Commands": [{"Type", "Body"}]},
    // answered by {"Results": [{"Type", "Body"}]} in the same order; results are handed out on the main thread.
    public class VallezaClient
    {
        /// <summary>
        /// Bounds both the HTTP request and the blocking wait in SendBatchIfNeeded.
        /// </summary>
        protected const int cTimeoutMilliseconds = 10000;

        protected static readonly HttpClient mHttp = new HttpClient { Timeout = TimeSpan.FromMilliseconds(cTimeoutMilliseconds) };

        /// <summary>
        /// Enums travel as their names and JSON keys match members regardless of case, so public
        /// fields of commands and results are read and written too.
        /// </summary>
        protected static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// mQueued holds the next batch; mSending and mRequest hold the batch in flight and are set
        /// and cleared together.
        /// </summary>
        protected List<Command> mQueued = new List<Command>();
        protected List<Command> mSending;
        protected Task<string> mRequest;

        public VallezaClient(string serverUri)
        {
            ServerUri = serverUri;
        }

        public static string ConfiguredServerUri
        {
            get
            {
                // Keeps the text after the first ';' with trailing slashes removed, e.g. "a;b/"
                // gives "b"; with no ';', IndexOf gives -1 and the whole string is kept.
                string setting = FConfig.VallezaServerString ?? string.Empty;
                return setting.Substring(setting.IndexOf(';') + 1).Trim().TrimEnd('/');
            }
        }

        public string ServerUri { get; protected set; }
        public string AccountId { get; set; }

        public event Action<Command, CommandResult> ResultReceived;
        public event Action<string> ConnectionFailed;

        public void Call(Command command)
        {
            // When offline the command is dropped and its Execute is never called.
            if (!FServer.EnableServer)
            {
                Debug.Log("VallezaClient: offline, " + command.GetType().Name + " not sent");
                return;
            }
            mQueued.Add(command);
        }

        public bool HasOutstandingBatch()
        {
            return mQueued.Count > 0 || mSending != null;
        }

        public void SendBatchIfNeeded(bool waitForResults)
        {
            if (mRequest == null && mQueued.Count > 0)
            {
                // The list is swapped rather than copied, so commands called during the request go
                // into a fresh list and the sent batch stays unchanged.
                mSending = mQueued;
                mQueued = new List<Command>();
                // Encoding happens here on the calling thread, so the background task only gets
                // the two strings.
                string body = EncodeBatch(AccountId, mSending);
                string uri = ServerUri + "/Commands";
                mRequest = Task.Run(() => Post(uri, body));
            }
            if (waitForResults && mRequest != null)
            {
                ((IAsyncResult)mRequest).AsyncWaitHandle.WaitOne(cTimeoutMilliseconds);
                // May also start a batch from commands queued by result handlers; that batch is
                // not waited for.
                Update();
            }
        }

        public void Update()
        {
            if (mRequest != null && mRequest.IsCompleted)
            {
                FinishBatch();
            }
            if (mRequest == null && mQueued.Count > 0)
            {
                SendBatchIfNeeded(false);
            }
        }

        protected void FinishBatch()
        {
            List<Command> commands = mSending;
            Task<string> request = mRequest;
            // Cleared before any callback runs, so handlers that call Call or SendBatchIfNeeded
            // see no batch in flight and can start the next one.
            mSending = null;
            mRequest = null;
            if (request.IsFaulted || request.IsCanceled)
            {
                // GetBaseException unwraps the AggregateException of a faulted task to the
                // underlying HTTP or network error.
                Exception error = request.Exception != null ? request.Exception.GetBaseException() : null;
                string reason = error != null ? error.Message : "request cancelled";
                List<Command> dropped = new List<Command>(commands);
                // Queued commands are failed together with the sent ones; mQueued is cleared
                // before the callbacks, so commands called from them stay queued for the next
                // batch.
                dropped.AddRange(mQueued);
                mQueued.Clear();
                if (ConnectionFailed != null)
                {
                    ConnectionFailed(reason);
                }
                foreach (Command command in dropped)
                {
                    try
                    {
                        command.Execute(new CommandResult { WasSuccessful = false, Reason = reason }, Validity.Failure(reason));
                    }
                    catch (Exception e)
                    {
                        // Logged per command so one throwing handler does not stop the rest from
                        // being told.
                        Debug.LogException(e);
                    }
                }
                return;
            }

            // DecodeResults always returns exactly commands.Count entries, so results[i] lines up
            // with commands[i].
            List<CommandResult> results = DecodeResults(request.Result, commands.Count);
            for (int i = 0; i < commands.Count; i++)
            {
                CommandResult result = results[i];
                Validity validity = result.WasSuccessful ? Validity.Success : Validity.Failure(result.Reason);
                try
                {
                    // The event runs before Execute; if the event throws, Execute is skipped for
                    // that command and the loop moves on.
                    if (ResultReceived != null)
                    {
                        ResultReceived(commands[i], result);
                    }
                    commands[i].Execute(result, validity);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void Reset(string serverUri)
        {
            // Queued and in-flight commands are dropped without Execute; a request still running
            // is no longer tracked, and its answer is ignored.
            ServerUri = serverUri;
            mQueued.Clear();
            mSending = null;
            mRequest = null;
        }

        protected static string EncodeBatch(string accountId, List<Command> commands)
        {
            JsonArray list = new JsonArray();
            foreach (Command command in commands)
            {
                list.Add(new JsonObject
                {
                    ["Type"] = command.GetType().Name,
                    ["Body"] = JsonSerializer.SerializeToNode(command, command.GetType(), mJsonOptions)
                });
            }
            return new JsonObject { ["AccountId"] = accountId, ["Commands"] = list }.ToJsonString();
        }

        /// <summary>
        /// Matches results to commands by position: if the answer is unparseable, too short or an
        /// entry has no Body, that slot gets a failed "No result"; e.g. count 3 with two entries
        /// leaves the third failed.
        /// </summary>
        protected static List<CommandResult> DecodeResults(string json, int count)
        {
            List<CommandResult> results = new List<CommandResult>();
            JsonArray list = null;
            try
            {
                JsonNode root = JsonNode.Parse(json);
                list = root != null ? root["Results"] as JsonArray : null;
            }
            catch (JsonException e)
            {
                Debug.LogError("VallezaClient: bad answer: " + e.Message);
            }
            for (int i = 0; i < count; i++)
            {
                JsonNode entry = list != null && i < list.Count ? list[i] : null;
                CommandResult result = null;
                if (entry != null && entry["Body"] != null)
                {
                    // A missing Type yields just the namespace prefix, which resolves to no type,
                    // so the entry falls back to the base CommandResult.
                    Type type = typeof(CommandResult).Assembly.GetType("Valleza.Server.Data." + (string)entry["Type"]);
                    if (type == null || !typeof(CommandResult).IsAssignableFrom(type))
                    {
                        type = typeof(CommandResult);
                    }
                    try
                    {
                        result = (CommandResult)entry["Body"].Deserialize(type, mJsonOptions);
                    }
                    catch (JsonException e)
                    {
                        Debug.LogError("VallezaClient: bad " + type.Name + ": " + e.Message);
                    }
                }
                results.Add(result ?? new CommandResult { WasSuccessful = false, Reason = "No result" });
            }
            return results;
        }

        protected static async Task<string> Post(string uri, string body)
        {
            using (StringContent content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await mHttp.PostAsync(uri, content))
            {
                // A non-success status throws, which faults the task, so FinishBatch treats it
                // like a connection failure.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
