/*
 * Wraps one IBM MQ client connection and the work done over it. Connect builds the connection from
 * ConnectionParameters and also writes the channel, host, port and TLS settings into the
 * process-wide MQEnvironment. The resulting queue manager is kept in a field that most other
 * methods check through CheckValidConnection before use. Message methods open a queue handle per
 * call unless the caller passes one in, and close only the handles they opened. Administrative
 * queries send PCF commands through a lazily created PCFMessageAgent held in a second field and
 * reused until Purge or Dispose drops it. Downloaded bodies are keyed by the hex text of each
 * message id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Transactions;

using IBM.WMQ;
using IBM.WMQ.PCF;

using log4net;

using VALRITO.Libraries.IBM.MQ.Helpers;
using VALRITO.Libraries.IBM.MQ.Models;

namespace VALRITO.Libraries.IBM.MQ
{
    /// <summary>
    /// Instances share two pieces of state across calls, the queue manager and the PCF agent, so
    /// Connect must succeed before any queue operation or PCF query.
    /// </summary>
    public class MQHandler : IDisposable
    {
        /// <summary>
        /// Set only by Connect. While it is null, CheckValidConnection throws, so every guarded
        /// method fails fast instead of dereferencing it.
        /// </summary>
        private MQQueueManager _queueManager = null;
        /// <summary>
        /// Created on first use by ConnectToPcfMessageAgent on top of _queueManager and reused by
        /// every later PCF query. Purge and Dispose set it back to null, so the next query builds
        /// and connects a fresh agent.
        /// </summary>
        private PCFMessageAgent _messageAgent = null;
        /// <summary>
        /// One logger for all instances, named after the namespace of the declaring type rather
        /// than the class itself.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Namespace);

        /// <summary>
        /// Does no work; no connection exists until Connect is called.
        /// </summary>
        public MQHandler() { }

        public void Dispose()
        {
            // The agent was connected over _queueManager, so it is released first while that
            // connection is still open.
            if (_messageAgent != null)
            {
                _messageAgent.Disconnect();
                _messageAgent = null;
            }

            if (_queueManager != null)
            {
                // Close and Disconnect run in that order, and the field is then nulled, so a
                // second Dispose does nothing and later guarded calls throw
                // InvalidOperationException.
                _queueManager.Close();
                _queueManager.Disconnect();
                _queueManager = null;
            }
        }

        /// <summary>
        /// Connects to the MQ Queue Manager using MQEnvironment  
        /// Read http://www-01.ibm.com/support/knowledgecenter/#!/SSFKSJ_7.1.0/com.ibm.mq.dev.doc/q032720_.htm 
        /// for more details on how to configure
        /// </summary>
        public bool Connect(string queueManagerName, string channelInfo, bool useXAClient, bool useSSL, bool useCCDT, int port, string channelName, string hostName, string userName, string password, string sslCipherSpec = null, string sslKeyPath = null, string sslPeerNameProperty = null, string sslCertificateLabel = null)
        {
            // Closes any current connection before a new one is made, so calling Connect a second
            // time does not leave the earlier queue manager connected.
            Disconnect();

            // A non-blank channelInfo is split on '/', and its first token replaces the
            // channelName argument. The string needs at least three tokens or indexing throws
            // IndexOutOfRangeException; for example, "CH1/TCP/host(1414)" gives channelName "CH1".
            if (!string.IsNullOrWhiteSpace(channelInfo))
            {
                string[] channelInfoTokens = channelInfo.Split('/');
                channelName = channelInfoTokens[0];
                string transport = channelInfoTokens[1];
                string connectionName = channelInfoTokens[2];
            }

            // MQEnvironment is static, so these values are shared by every MQHandler in the
            // process, and the most recent Connect decides them.
            MQEnvironment.Channel = channelName;
            MQEnvironment.Hostname = hostName;

             // Without TLS, both settings are reset to null so that values left by an earlier TLS
             // Connect in the same process do not carry over.
             if (useSSL)
             {
                 MQEnvironment.SSLCipherSpec = sslCipherSpec;
                 MQEnvironment.SSLKeyRepository = sslKeyPath;
             }
             else
             {
                 MQEnvironment.SSLCipherSpec = null;
                 MQEnvironment.SSLKeyRepository = null;
             }

            try
            {
                ConnectionParameters param = new ConnectionParameters();

                // Credentials are attached only when a user name is given. A null, empty or
                // whitespace user name sends none, and the password is then not used.
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    param.Username = userName;
                    param.Password = password;
                }
                 
                param.ChannelName = channelName;
                // The host name is used as the connection name, and the port is written both to
                // the parameters and to MQEnvironment.
                param.ConnectionName = hostName;
                param.ConnectionType = ConnectionType.Client;
                param.QueueManager = queueManagerName;
                MQEnvironment.Port = port;
                param.Port = port;

                // TLS fields on the parameters are set only when useSSL is true. The cipher spec
                // argument is passed as SSLCipherKey, and the peer name and certificate label may
                // stay null.
                if (useSSL)
                {
                    param.UseSSL = useSSL;
                    param.SSLCipherKey = sslCipherSpec;
                    param.SSLKeyRepository = sslKeyPath;
                    param.SSLPeerNameProperty = sslPeerNameProperty;
                    param.SSLCertificateLabel = sslCertificateLabel;
                }

                // A null connection is turned into a plain Exception. The catch below handles only
                // MQException, so that Exception leaves the method without being logged here.
                _queueManager = param.GetConnection();

                if (_queueManager == null)
                {
                    throw new Exception("There is a problem creating the IBM MQ queue manager. _queueManager variable is null");
                }
            }
            catch (MQException ex)
            {
                // MQ failures are logged with the queue manager name and rethrown unchanged, so
                // Connect either returns true or throws; it never returns false.
                _log.Error("There is a problem to connect with the IBM MQ Queue Manager: '" + queueManagerName + "'", ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Get a queue handle for inquiry
        /// </summary>
        public MQQueue GetAccessQueueForInquiry(string queueName)
        {
            // Opens the queue with a fixed open-option value. The caller owns the returned handle
            // and must close it. QueueDepth and the error paths of DownloadMessage obtain their
            // depth through this method.
            CheckValidConnection();

            MQQueue accessQueue = _queueManager.AccessQueue(queueName, 8224); // MQOO_INQUIRE | MQOO_FAIL_IF_QUIESCING

            return accessQueue;
        }

        /// <summary>
        /// Get a queue handle for browsing
        /// </summary>
        public MQQueue GetAccessQueueForBrowse(string queueName)
        {
            // Opens a handle for browsing, which reads messages without removing them.
            // DownloadMessage uses it when no handle is passed in; the caller owns the result.
            CheckValidConnection();

            MQQueue accessQueue = _queueManager.AccessQueue(queueName, 8200);

            return accessQueue;
        }

        /// <summary>
        /// Get an output queue handle
        /// </summary>
        public MQQueue GetAccessQueueForPut(string queueName)
        {
            // Opens a handle for putting. Both PutMessage overloads fall back to it when the
            // caller gives no handle, and they close that handle themselves.
            CheckValidConnection();

            MQQueue accessQueue = _queueManager.AccessQueue(queueName, 8208);

            return accessQueue;
        }

        /// <summary>
        /// Get an input queue handle
        /// </summary>
        public MQQueue GetAccessQueueForGet(string queueName)
        {
            // Opens a handle for destructive gets. GetMessage falls back to it, and closes it when
            // closeWhenDone is true.
            CheckValidConnection();

            MQQueue accessQueue = _queueManager.AccessQueue(queueName, 8193);

            return accessQueue;
        }

        /// <summary>
        /// Uses the current queue manager connection, creates a new message and sends it to the queue    
        /// </summary>
        /// <param name="queueName">Queue name</param>
        /// <param name="messageString">Message string</param>
        public void PutMessage(string queueName, string messageString, bool persistent, MQQueue accessQueue = null)
        {
            // Fails with InvalidOperationException before any queue is opened when Connect has not
            // run.
            CheckValidConnection();
            // A queue passed in by the caller is reused and never closed by this method, while
            // one opened here is closed before it returns.
            MQQueue openedQueue = accessQueue == null ? GetAccessQueueForPut(queueName) : null;
            accessQueue = accessQueue ?? openedQueue;

            try
            {
                MQMessage msg = new MQMessage();
                // The text is written into the body, and the format is set to the string format
                // name padded to the eight characters of the descriptor's format field, so
                // receivers can treat the body as text.
                msg.WriteString(messageString);
                msg.Format = "MQSTR   ";

                // The persistence flag maps directly to MQPER_PERSISTENT or MQPER_NOT_PERSISTENT;
                // the queue default is never used.
                if (persistent)
                {
                    msg.Persistence = MQC.MQPER_PERSISTENT;
                }
                else
                {

                    msg.Persistence = MQC.MQPER_NOT_PERSISTENT;
                }

                MQPutMessageOptions pmo = new MQPutMessageOptions();

                // With an active ambient System.Transactions transaction, the put is made under
                // syncpoint and becomes part of that unit of work. If the queue manager reports
                // syncpoint as unavailable, a plain Exception is thrown and nothing is put.
                // Without a transaction, the message is put outside syncpoint.
                if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
                {
                    if (_queueManager.SyncPointAvailability != MQC.MQSP_AVAILABLE)
                    {
                        throw new Exception("SyncPointAvailability = false");
                    }

                    System.Diagnostics.Trace.WriteLine("Active transaction !!!!");

                    pmo.Options = MQC.MQPMO_FAIL_IF_QUIESCING | MQC.MQPMO_SYNCPOINT;
                }
                else
                {
                    pmo.Options = MQC.MQPMO_FAIL_IF_QUIESCING | MQC.MQPMO_NO_SYNCPOINT;
                }

                accessQueue.Put(msg, pmo);
            }
            catch (MQException ex)
            {
                // Only MQException is wrapped, with its full text in the message and as the inner
                // exception. Other exceptions, such as the syncpoint Exception above, pass through
                // unwrapped.
                throw new Exception("PutMessage failed, Exception: " + ex.ToString(), ex);
            }
            finally
            {
                // Runs on success and on failure, but closes only the handle opened by this call.
                // A caller-supplied handle stays open.
                if (openedQueue != null && openedQueue.IsOpen)
                {
                    openedQueue.Close();
                }
            }
        }

        /// <summary>
        /// Uses the current queue manager connection and sends the message to the queue    
        /// </summary>
        /// <param name="queueName">Queue name</param>
        /// <param name="queueMessage">Queue Message</param>
        public void PutMessage(string queueName, MQMessage queueMessage, MQQueue accessQueue)
        {
            // Same flow as the string overload, except that body, format and persistence come from
            // the caller's message unchanged. accessQueue has no default here but may still be
            // null, in which case a put handle is opened and then closed.
            CheckValidConnection();
            MQQueue openedQueue = accessQueue == null ? GetAccessQueueForPut(queueName) : null;
            accessQueue = accessQueue ?? openedQueue;

            try
            {
                MQPutMessageOptions pmo = new MQPutMessageOptions();

                // The same transaction rule applies: syncpoint inside an active ambient
                // transaction, and an Exception when the queue manager cannot provide syncpoint.
                if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
                {
                    if (_queueManager.SyncPointAvailability != MQC.MQSP_AVAILABLE)
                    {
                        throw new Exception("SyncPointAvailability = false");
                    }

                    System.Diagnostics.Trace.WriteLine("Active transaction !!!!");

                    pmo.Options = MQC.MQPMO_FAIL_IF_QUIESCING | MQC.MQPMO_SYNCPOINT;
                }
                else
                {
                    pmo.Options = MQC.MQPMO_FAIL_IF_QUIESCING | MQC.MQPMO_NO_SYNCPOINT;
                }

                accessQueue.Put(queueMessage, pmo);
            }
            catch (MQException ex)
            {
                throw new Exception("PutMessage failed, Exception: " + ex.ToString(), ex);
            }
            finally
            {
                if (openedQueue != null && openedQueue.IsOpen)
                {
                    openedQueue.Close();
                }
            }
        }

        /// <summary>
        /// Get the list of topics from the queue manager 
        /// </summary>
        /// <returns>List of topics</returns>
        public List<Topic> GetTopics(bool filterSystemQueues = false)
        {
            // Builds topics from one PCF inquiry and then fills their subscription counts with a
            // second. Only MQException is caught: it is logged, the topics gathered so far are
            // kept, and no error reaches the caller.
            CheckValidConnection();
            List<Topic> Topics = new List<Topic>();
            
            try
            {
                ConnectToPcfMessageAgent();

                PCFMessage pcfMsg = new PCFMessage(MQC.MQCMD_INQUIRE_TOPIC);
                // The "*" name asks the queue manager for all topic objects. Each response message
                // describes one topic.
                pcfMsg.AddParameter(MQC.MQCA_TOPIC_NAME, "*");

                PCFMessage[] pcfResponse = _messageAgent.Send(pcfMsg);

                foreach (PCFMessage targetTopic in pcfResponse)
                {
                    PCFParameter[] targetParameters = targetTopic.GetParameters();

                    Topic topicInfo = new Topic
                    {
                        QueueType = QueueType.Topic
                    };

                    // adding turns true only once a usable topic name is seen. i counts how many
                    // of the three wanted parameters (name, description, publish flag) have been
                    // read, so the scan can stop early.
                    bool adding = false;
                    int i = 0;

                    foreach (PCFParameter targetParameter in targetParameters)
                    {
                        if (targetParameter.Parameter == MQC.MQCA_TOPIC_NAME)
                        {
                            var topicName = (string)targetParameter.GetValue();

                            if (topicName == null)
                            {
                                // A null name ends the scan for this topic while adding is still
                                // false, so the topic is dropped.
                                break;
                            }

                            topicInfo.Name = topicName.Trim();

                            // && binds tighter than ||, so AMQ. names are always dropped and
                            // SYSTEM. names only when filterSystemQueues is true. For example,
                            // with the flag false, "SYSTEM.BASE.TOPIC" is kept and "AMQ.X" is
                            // dropped. The prefix test runs on the untrimmed name.
                            if ((filterSystemQueues && topicName.IndexOf("SYSTEM.") == 0) || topicName.IndexOf("AMQ.") == 0)
                            {
                                break;
                            }

                            adding = true;
                            i++;
                        }
                        else if (targetParameter.Parameter == MQC.MQCA_TOPIC_DESC)
                        {
                            topicInfo.Description = (string)targetParameter.GetValue();

                            if (topicInfo.Description != null)
                            {
                                topicInfo.Description = topicInfo.Description.Trim();
                            }

                            i++;
                        }
                        else if (targetParameter.Parameter == MQC.MQIA_INHIBIT_PUB)
                        {
                            int inhibit = (int)targetParameter.GetValue();
                            // Publishing counts as allowed unless the value equals
                            // MQTA_PUB_INHIBITED, so any other value is treated as allowed.
                            topicInfo.Properties.AllowPutMessages = !(inhibit == MQC.MQTA_PUB_INHIBITED);
                            i++;
                        }

                        // break, wait for 3 values
                        if (i == 3)
                        {
                            break;
                        }
                    }

                    // i cannot filter this in the query earlier, due some limits 
                    if (adding == false)
                    {
                        // Covers both a null name and a filtered prefix. In the filtered case Name
                        // was already set on the discarded object.
                        continue;
                    }

                    Topics.Add(topicInfo);
                }

            }
            catch (MQException ex)
            {
                _log.Error("Problem GetTopics information", ex);
            }

            // Runs even after the inquiry failed. With an empty list it returns at once without
            // touching the connection.
            SetSubscriptionCountForTopics(Topics);

            return Topics;
        }

        /// <summary>
        /// Get subscriptions for a Topic List 
        /// </summary>
        internal void SetSubscriptionCountForTopics(List<Topic> topics)
        {

            // Returns before the connection check, so an empty list never needs a live connection
            // or sends a PCF command.
            if (topics == null || topics.Count == 0)
            {
                return;
            }

            CheckValidConnection();

            try
            {
                ConnectToPcfMessageAgent();

                PCFMessage[] pcfResponse;
                // Sends one PCF command, code 183, with the topic string "+". Each response
                // message is read for two parameters, matched below by the codes 2105 and 204.
                PCFMessage pcfMsg = new PCFMessage(183);
                pcfMsg.AddParameter(MQC.MQCA_TOPIC_STRING, "+");
                pcfResponse = _messageAgent.Send(pcfMsg);


                foreach (PCFMessage targetCluster in pcfResponse)
                {
                    PCFParameter[] targetParameters = targetCluster.GetParameters();

                    Subscription subscription = new Subscription
                    {
                        QueueType = QueueType.Topic
                    };

                    bool adding = false;

                    int subscriptionCount = 0;
                    int i = 0;

                    foreach (PCFParameter targetParameter in targetParameters)
                    {
                        // A null value skips only this parameter (continue), unlike GetTopics,
                        // where a null name ends the whole scan.
                        if (targetParameter.Parameter == 2105)
                        {
                            var topicName = (string)targetParameter.GetValue();

                            if (topicName == null)
                            {
                                continue;
                            }

                            subscription.TopicName = topicName.Trim();

                            // SYSTEM. and AMQ. names are always excluded here, whatever the
                            // caller's filter. Such topics keep whatever SubscriptionCount they
                            // already had.
                            if (topicName.IndexOf("SYSTEM.") == 0 || topicName.IndexOf("AMQ.") == 0)
                            {
                                break;
                            }

                            adding = true;

                            i++;
                        }
                        else if (targetParameter.Parameter == 204)
                        {
                            subscriptionCount = (int)targetParameter.GetValue();
                            i++;
                        }

                        // break, wait for 2 values
                        if (i == 2)
                        {
                            break;
                        }

                    }

                    // i cannot filter this in the query earlier, due some limits 
                    if (adding)
                    {
                        // The match ignores case and updates only the first topic with that name.
                        // When several responses name the same topic, the last one processed sets
                        // the count, and names not in the list are ignored.
                        Topic foundTopic = topics.FirstOrDefault(f => string.Compare(f.Name, subscription.TopicName, true) == 0);

                        if (foundTopic != null)
                        {
                            foundTopic.Properties.SubscriptionCount = subscriptionCount;
                        }
                    }

                }
            }
            catch (MQException ex)
            {
                // Logged and swallowed, so some or all counts may be left unset with no error for
                // the caller.
                _log.Error("There is a problem to fetch information about subscriptions", ex);
            }
        }

        /// <summary>
        /// Get the list of message properties
        /// </summary>
        public List<MessageProperty> GetMessageProperties(MQMessage msg)
        {
            // Works only on a message already held in memory and needs no connection. The "%"
            // pattern asks for every property name.
            List<MessageProperty> list = new List<MessageProperty>();
            IEnumerator propertyEnum = msg.GetPropertyNames("%");

            if (propertyEnum != null)
            {
                while (propertyEnum.MoveNext())
                {
                    string name = propertyEnum.Current.ToString();
                    // The runtime type of the object value chooses the typed getter, so each
                    // property is read twice. The same runtime type is stored in
                    // MessageProperty.Type.
                    Type type = msg.GetObjectProperty(name).GetType();

                    string value = "";
                    if (type == typeof(string))
                    {
                        value = msg.GetStringProperty(name);
                    }
                    else if (type == typeof(int))
                    {
                        // Numbers go through ToString with the current thread culture. A double of
                        // 1.5 becomes "1,5" under a culture that uses a decimal comma.
                        value = msg.GetIntProperty(name).ToString();
                    }
                    else if (type == typeof(bool))
                    {
                        value = msg.GetBooleanProperty(name).ToString();
                    }
                    else if (type == typeof(short))
                    {
                        value = msg.GetShortProperty(name).ToString();
                    }
                    else if (type == typeof(long))
                    {
                        value = msg.GetLongProperty(name).ToString();
                    }
                    else if (type == typeof(double))
                    {
                        value = msg.GetDoubleProperty(name).ToString();
                    }
                    else if (type == typeof(float))
                    {
                        value = msg.GetFloatProperty(name).ToString();
                    }
                    else
                    {
                        // Any other type, such as a byte array, falls back to the object's own
                        // ToString; for a byte array that gives the type name, not its contents.
                        value = msg.GetObjectProperty(name).ToString();
                    }

                    list.Add(new MessageProperty
                    {
                        Key = name,
                        Value = value,
                        Type = type
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Purges (removes and discards) all the messages on the queue
        /// </summary>
        /// <param name="queueName">Queue name to be purged</param>
        public void Purge(string queueName)
        {
            // Clears the queue with a PCF command. Unlike the other PCF methods, it disconnects
            // and discards the agent after success, so the next PCF call creates a new one. Any
            // exception is logged with the queue name and rethrown, and on failure the agent is
            // kept.
            CheckValidConnection();
            try
            {
                ConnectToPcfMessageAgent();

                PCFMessage pcfMsg = new PCFMessage(MQC.MQCMD_CLEAR_Q);
                pcfMsg.AddParameter(MQC.MQCA_Q_NAME, queueName);
                _messageAgent.Send(pcfMsg);

                _messageAgent.Disconnect();
                _messageAgent = null;
            }
            catch (Exception ex)
            {
                _log.Error("There is a problem to purge the queue: '" + queueName + "'", ex);
                throw;
            }
        }

        /// <summary>
        /// Query details of channels in the queue manager
        /// </summary> 
        public List<ChannelInformation> GetChannels(bool filterSystemQueues = false)
        {
            // Lists channels with one PCF inquiry, then sends a separate status inquiry for each
            // channel it keeps. Any failure outside the per-channel status block is logged and
            // rethrown, so callers get either the full list or an exception.
            CheckValidConnection();

            List<ChannelInformation> Channels = new List<ChannelInformation>();

            try
            {
                ConnectToPcfMessageAgent();
                PCFMessage pcfMsg = new PCFMessage(MQC.MQCMD_INQUIRE_CHANNEL);
                pcfMsg.AddParameter(MQC.MQCACH_CHANNEL_NAME, "*");

                PCFMessage[] pcfResponse = _messageAgent.Send(pcfMsg);

                foreach (PCFMessage targetChannel in pcfResponse)
                {
                    PCFParameter[] targetParameters = targetChannel.GetParameters();

                    // Each record starts as a server channel with status NA. Those values remain
                    // when the matching parameters are absent or the status lookup fails.
                    ChannelInformation channelInformation = new ChannelInformation
                    {
                        ChannelType = ChannelType.Server,
                        Status = ChannelInformationStatus.NA
                    };

                    foreach (PCFParameter targetParameter in targetParameters)
                    {
                        // Parameter 1620 marks the record as a client channel. The channel-name
                        // parameter falls through to the code below, and every other parameter is
                        // skipped. Because the record is added as soon as the name is handled,
                        // ChannelType is Client only when 1620 comes before the name in the
                        // response.
                        switch (targetParameter.Parameter)
                        {
                            case 1620:
                                channelInformation.ChannelType = ChannelType.Client;
                                continue;
                            case MQC.MQCACH_CHANNEL_NAME:
                                // do nothing got for free
                                break;
                            default:
                                continue;
                        }

                        string channelName = ((string)targetParameter.GetValue()).Trim();

                        // SYSTEM. channels are dropped only when filterSystemQueues is true; AMQ.
                        // channels are always dropped. The prefix test runs on the trimmed name.
                        if (filterSystemQueues && channelName.IndexOf("SYSTEM.") == 0)
                        {
                            continue;
                        }

                        if (channelName.IndexOf("AMQ.") == 0)
                        {
                            continue;
                        }

                        try
                        {
                            // Reuses the pcfMsg variable for a status inquiry on this one channel.
                            // The extra parameter lists the channel name and status attribute
                            // codes as the fields wanted back.
                            pcfMsg = new PCFMessage(MQC.MQCMD_INQUIRE_CHANNEL_STATUS);
                            pcfMsg.AddParameter(MQC.MQCACH_CHANNEL_NAME, channelName);
                            pcfMsg.AddParameter(1524, new int[] { MQC.MQCACH_CHANNEL_NAME, MQC.MQIACH_CHANNEL_STATUS });

                            var pcfResponseStatus = _messageAgent.Send(pcfMsg);

                            // Only the first response message is read. The status integer is cast
                            // straight to ChannelInformationStatus, so it maps to the enum member
                            // with the same numeric value.
                            foreach (PCFParameter targetParameter2 in pcfResponseStatus[0].GetParameters())
                            {
                                if (targetParameter2.Parameter == MQC.MQIACH_CHANNEL_STATUS)
                                {
                                    channelInformation.Status = (ChannelInformationStatus)targetParameter2.GetValue();
                                }
                            }
                        }
                        catch (MQException ex)
                        {
                            // A status-not-found reason is silent and leaves Status as it was.
                            // Other MQ reasons are logged, and the channel is still added.
                            if (ex.ReasonCode != MQC.MQRCCF_CHL_STATUS_NOT_FOUND)
                            {
                                _log.Error("Problem GetChannel Status (MQRCCF_CHL_STATUS_NOT_FOUND) set = ChannelInformationStatus.NA", ex);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any non-MQ failure is logged and Status is forced back to NA before
                            // the channel is added.
                            _log.Error("Problem GetChannel Status set = ChannelInformationStatus.NA", ex);
                            channelInformation.Status = ChannelInformationStatus.NA;
                        }

                        // The name is set only after the status lookup, so each added record
                        // carries the trimmed name.
                        channelInformation.Name = channelName;
                        Channels.Add(channelInformation);
                    }

                }
            }
            catch (Exception ex)
            {
                _log.Error("Problem GetChannels", ex);
                throw;
            }

            return Channels;
        }

        private void ConnectToPcfMessageAgent()
        {

            // Creates and connects the agent only once. It does not check _queueManager itself, so
            // every caller runs CheckValidConnection first. The wait interval passed to the agent
            // is 60.
            if (_messageAgent == null)
            {
                _messageAgent = new PCFMessageAgent();
                _messageAgent.Connect(_queueManager);
                _messageAgent.SetWaitInterval(60);
            }
        }


        /// <summary>
        /// Query details of listeners defined on the queue manager
        /// </summary>
        public List<ListenerInformation> GetListeners(bool filterSystemQueues = false)
        {
            // Lists listeners with one PCF inquiry and judges each one running or not by a
            // separate status inquiry. Any failure outside that inner check is logged and
            // rethrown.
            CheckValidConnection();

            List<ListenerInformation> listeners = new List<ListenerInformation>();

            try
            {
                ConnectToPcfMessageAgent();

                // Lets get the Listeners
                PCFMessage pcfMsg = new PCFMessage(MQC.MQCMD_INQUIRE_LISTENER);
                pcfMsg.AddParameter(MQC.MQCACH_LISTENER_NAME, "*");

                PCFMessage[] pcfResponse = _messageAgent.Send(pcfMsg);

                foreach (PCFMessage targetChannel in pcfResponse)
                {
                    PCFParameter[] targetParameters = targetChannel.GetParameters();
                    // One record per response message; it is filled by whichever name and
                    // description parameters appear, in any order.
                    ListenerInformation listenerInformation = new ListenerInformation();               
    
                    foreach (PCFParameter targetParameter in targetParameters)
                    {
                        switch (targetParameter.Parameter)
                        {
                            case MQC.MQCACH_LISTENER_NAME:
                                string listenerName = ((string)targetParameter.GetValue()).Trim();

                                // AMQ. listeners are always skipped, and SYSTEM. ones only with
                                // filterSystemQueues. The continue moves on to the next parameter,
                                // so a skipped listener is never added to the list.
                                if ((filterSystemQueues && listenerName.IndexOf("SYSTEM.") == 0) || listenerName.IndexOf("AMQ.") == 0)
                                {
                                    continue;
                                }

                                try
                                {
                                    // Only whether Send throws is used: a returned response of any
                                    // content counts as running, and any exception counts as not
                                    // running and is logged as a warning.
                                    var pcfMsg1 = new PCFMessage(MQC.MQCMD_INQUIRE_LISTENER_STATUS);
                                    pcfMsg1.AddParameter(MQC.MQCACH_LISTENER_NAME, listenerName);
                                    _messageAgent.Send(pcfMsg1);
                                    listenerInformation.IsRunning = true;
                                }
                                catch (Exception ex)
                                {
                                    listenerInformation.IsRunning = false;
                                    _log.Warn("Listener '" + listenerName + "' is not running", ex);
                                }

                                listenerInformation.Name = listenerName;
                                // The record is added as soon as its name is handled. A
                                // description read later still reaches it, because the list holds
                                // the same object.
                                listeners.Add(listenerInformation);
                                break;
                            case MQC.MQCACH_LISTENER_DESC:
                                listenerInformation.Description = (string)targetParameter.GetValue();

                                if (listenerInformation.Description != null)
                                {
                                    // A null description stays null; otherwise surrounding spaces
                                    // are removed.
                                    listenerInformation.Description = listenerInformation.Description.Trim();
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Problem to get Listeners", ex);
                throw;
            }

            return listeners;
        }

        /// <summary>
        /// Uses queue manager to get the list of queues   
        /// Based on http://ibmmq-mqcontentgeneralcontent.ibmmq.ibmcloud.com/IBM/api/programs/pcf/index.html?language=dotnet&programid=854#inquire-queue-ref-body_brief
        /// </summary>
        public List<QueueInformation> GetQueues(bool filterSystemQueues = true)
        {
            // Same as calling the retrying overload with zero retries, so the first PCF failure is
            // final. System queues are filtered by default.
            return GetQueues(0, filterSystemQueues);
        }

        /// <summary>
        /// Uses queue manager to get the list of queues, with retries
        /// Based on http://ibmmq-mqcontentgeneralcontent.ibmmq.ibmcloud.com/IBM/api/programs/pcf/index.html?language=dotnet&programid=854#inquire-queue-ref-body_brief
        /// </summary>
        public List<QueueInformation> GetQueues(int retries, bool filterSystemQueues = true)
        {
            // Counts response entries whose name could not be read because of a PCFException. This
            // count decides the abnormal-result check after the loop.
            var skipped = 0;

            CheckValidConnection();

            List<QueueInformation> Queues = new List<QueueInformation>();

            try
            {
                ConnectToPcfMessageAgent();

                PCFMessage pcfMsg = new PCFMessage(MQC.MQCMD_INQUIRE_Q);
                pcfMsg.AddParameter(MQC.MQCA_Q_NAME, "*");

                var trackingGuid = Guid.NewGuid();
                // The wildcard inquiry goes through TrySend, which can repeat it up to retries
                // more times on some MQ reasons before failing.
                PCFMessage[] pcfResponse = TrySend(pcfMsg, trackingGuid, retries);
                var pcfResponseLength = pcfResponse.Length;

                for (int pcfResponseIdx = 0; pcfResponseIdx < pcfResponseLength; pcfResponseIdx++)
                {
                    try
                    {
                        // Each response entry is handled on its own. A null result means the entry
                        // was filtered or had no name; otherwise TryAddQueueInformation fills in
                        // the attributes before the queue is added.
                        var queueInformation = TryGetQueueInformation(filterSystemQueues, pcfResponse, pcfResponseIdx);

                        if (queueInformation == null)
                        {
                            continue;
                        }

                        TryAddQueueInformation(pcfResponse, pcfResponseIdx, queueInformation);

                        Queues.Add(queueInformation);
                    }
                    catch (PCFException ex)
                    {
                        _log.Warn(string.Format("Failed to get queue name, zero index {0} of {1}", pcfResponseIdx, pcfResponseLength), ex);
                        // A PCFException skips only this entry, so one bad entry does not lose the
                        // rest of the list.
                        skipped++;
                    }
                    catch (MQException ex)
                    {
                        // Reason code 2085 skips the entry. Any other MQ reason is logged and
                        // rethrown, and the outer catch logs it again before it reaches the
                        // caller.
                        if (ex.ReasonCode == 2085)
                        {
                            continue;
                        }

                        _log.Error("Problem GetQueues information", ex);
                        throw;
                    }
                }

                // Throws only when entries failed and none were collected. For example, if 5
                // entries all raise PCFException, the message reports found 5, ErrorCount 5 and
                // Queues filtered 0. Entries that were only filtered by prefix leave skipped at 0,
                // so an empty list is then returned normally.
                if (skipped > 0 && Queues.Count == 0)
                {
                     throw new InvalidProgramException(string.Format("Abnormal condition error, found {0} queues, FilterSystemQueues {1}, ErrorCount {2}, Queues filtered {3}", pcfResponseLength, filterSystemQueues, skipped, (pcfResponseLength - skipped)));
                }

            }
            catch (MQException ex)
            {
                // Catches only MQException; the InvalidProgramException above reaches the caller
                // without this log line.
                _log.Error("GetQueues: There is a problem to get information about the queues", ex);
                throw;
            }

            return Queues;
        }

        private PCFMessage[] TrySend(PCFMessage pcfMsg, Guid trackingGuid, int reattempts = 0, int attempt = 0)
        {
            try
            {
                // Retries only on failed completion with an unknown-object-name or
                // no-message-available reason, and only while attempt is below reattempts. Each
                // retry sleeps 250 ms times the attempt number, so reattempts 3 waits 250, 500 and
                // 750 ms. The innermost call writes the final log and rethrows. An exception from
                // a nested call escapes the outer frame's catch unlogged.
                return _messageAgent.Send(pcfMsg);
            }
            catch (MQException ex)
            {
                if (ex.CompCode == MQC.MQCC_FAILED)
                {
                    if (ex.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME || ex.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE) // 2085, 2033
                    {
                        if (attempt < reattempts)
                        {
                            attempt++;

                            _log.Error(string.Format("Failed to send PCFMessage, will retry {0} of {1}", attempt, reattempts), ex);

                            System.Threading.Thread.Sleep(250 * attempt);

                            return TrySend(pcfMsg, trackingGuid, reattempts, attempt);
                        }
                    }
                }

                if (attempt > 0)
                {
                    _log.Error(string.Format("Failed during send PCFMessage after {0} retries no more attempts will be made", attempt), ex);
                }
                else
                {
                    _log.Error("Failed during send PCFMessage", ex);
                }

                throw;
            }
        }

        private static QueueInformation TryGetQueueInformation(bool filterSystemQueues, PCFMessage[] pcfResponse, int pcfResponseIdx, int tryCount = 0)
        {
            try
            {
                // Local is only the starting type. TryAddQueueInformation later replaces it with
                // the reported type, or NA when no type parameter is found.
                QueueInformation queueInformation = new QueueInformation
                {
                    QueueType = QueueType.Local  // Default Queue type 
                };

                var queueName = pcfResponse[pcfResponseIdx].GetStringParameterValue(MQC.MQCA_Q_NAME);

                // A missing name yields null, so GetQueues skips the entry.
                if (queueName == null)
                {
                    return null;
                }

                // A whitespace-only name is not trimmed. For example, "   " passes both prefix
                // checks and comes back as a queue named "   ".
                if (!string.IsNullOrWhiteSpace(queueName))
                {
                    queueName = queueName.Trim();
                }

                // SYSTEM. queues are dropped only when filterSystemQueues is true; AMQ. queues are
                // always dropped.
                if (filterSystemQueues && queueName.IndexOf("SYSTEM.") == 0)
                {
                    return null;
                }

                if (queueName.IndexOf("AMQ.") == 0)
                {
                    return null;
                }

                queueInformation.Name = queueName;
                return queueInformation;
            }
            catch (MQException ex)
            {
                // On an unknown-object-name reason the same entry is read once more, straight away
                // (tryCount 0 to 1). A second failure is logged and rethrown. Other exceptions,
                // including PCFException, go to GetQueues unchanged.
                if (ex.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
                {
                    if (tryCount == 0)
                    {
                        tryCount++;

                        _log.Info(string.Format("E-003, Problem getting queue information for queue index: {0}, will retry [count: {1}]", pcfResponseIdx, tryCount), ex);

                        return TryGetQueueInformation(filterSystemQueues, pcfResponse, pcfResponseIdx, tryCount);
                    }
                    else
                    {
                        _log.Error(string.Format("E-003, Problem getting queue information for queue index: {0}, this was a retry [count: {1}]", pcfResponseIdx, tryCount), ex);

                    }

                }

                throw;
            }
        }

        private static void TryAddQueueInformation(PCFMessage[] pcfResponse, int pcfResponseIdx, QueueInformation queueInformation)
        {
            try
            {
                // The integer attributes are gathered into nullables during the scan and applied
                // afterwards. The queue type, which decides between alias and local properties,
                // may arrive after them.
                PCFParameter[] targetParameters = pcfResponse[pcfResponseIdx].GetParameters();

                int? pullAllowed = null,
                     putAllowed = null,
                     maxDepth = null;

                // Stays NA when no queue-type parameter is present, and that NA then replaces the
                // Local default.
                QueueType queueType = QueueType.NA;

                foreach (PCFParameter targetParameter in targetParameters)
                {
                    // A bad cast on one parameter is logged, and the remaining parameters are
                    // still read.
                    try
                    {
                        switch (targetParameter.Parameter)
                        {
                            case MQC.MQCA_Q_DESC:
                                queueInformation.Description = (string)targetParameter.GetValue();

                                if (queueInformation.Description != null)
                                {
                                    queueInformation.Description = queueInformation.Description.Trim();
                                }

                                break;
                            case MQC.MQCA_BASE_Q_NAME:
                                // The base queue name and base type both go into
                                // AliasQueueProperties. Whichever of the two arrives first creates
                                // the object, and the second sets its field.
                                if (queueInformation.Properties == null)
                                {
                                    queueInformation.Properties = new AliasQueueProperties { BaseQueueName = (string)targetParameter.GetValue() };
                                }
                                else
                                {
                                    ((AliasQueueProperties)queueInformation.Properties).BaseQueueName = (string)targetParameter.GetValue();
                                }
                                break;
                            case MQC.MQIA_BASE_TYPE:
                                int typeValue = (int)targetParameter.GetValue();

                                BaseQueueTypeEnum baseType = BaseQueueTypeEnum.Queue;

                                // A base type not defined in BaseQueueTypeEnum falls back to Queue
                                // rather than being stored as an unnamed value.
                                if (Enum.IsDefined(typeof(BaseQueueTypeEnum), typeValue))
                                {
                                    baseType = (BaseQueueTypeEnum)typeValue;
                                }

                                if (queueInformation.Properties == null)
                                {
                                    queueInformation.Properties = new AliasQueueProperties { BaseQueueType = baseType };
                                }
                                else
                                {
                                    ((AliasQueueProperties)queueInformation.Properties).BaseQueueType = baseType;
                                }
                                break;
                            case MQC.MQIA_MAX_Q_DEPTH:
                                maxDepth = (int)targetParameter.GetValue();
                                break;
                            case MQC.MQIA_INHIBIT_GET: // pullAllowed
                                pullAllowed = (int)targetParameter.GetValue();
                                break;
                            case MQC.MQIA_INHIBIT_PUT: // putAllowed
                                putAllowed = (int)targetParameter.GetValue();
                                break;
                            case MQC.MQIA_Q_TYPE:
                                // The integer is cast straight to QueueType, so it maps to the
                                // enum member with the same numeric value.
                                queueType = (QueueType)targetParameter.GetValue();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("E-001, Problem adding queue information for queue: " + queueInformation.Name, ex);
                        continue;
                    }
                }

                if (queueInformation.Name != null)
                {
                    queueInformation.QueueType = queueType;

                    // Alias queues get AliasQueueProperties when none exist yet. Every other type
                    // gets LocalQueueProperties, which is the only place MaxDepth is stored.
                    if (queueInformation.QueueType == QueueType.Alias)
                    {
                        if (queueInformation.Properties == null)
                        {
                            queueInformation.Properties = new AliasQueueProperties();
                        }
                    }
                    else
                    {
                        if (queueInformation.Properties == null)
                        {
                            queueInformation.Properties = new LocalQueueProperties();
                        }

                        if (maxDepth.HasValue)
                        {
                            ((LocalQueueProperties)queueInformation.Properties).MaxDepth = maxDepth.Value;
                        }
                    }

                    if (pullAllowed.HasValue)
                    {
                        // Gets are allowed only when the value equals MQQA_GET_ALLOWED. When the
                        // parameter is absent, the property keeps its default.
                        queueInformation.Properties.AllowGetMessages = pullAllowed.Value == MQC.MQQA_GET_ALLOWED;
                    }

                    if (putAllowed.HasValue)
                    {
                        // The same rule applies for puts, compared with MQQA_PUT_ALLOWED.
                        queueInformation.Properties.AllowPutMessages = putAllowed.Value == MQC.MQQA_PUT_ALLOWED;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so GetQueues still adds the queue with whatever attributes
                // were read.
                _log.Error("E-002, Problem adding queue information for queue: " + queueInformation.Name, ex);
            }
        }

        private static string ToHexString(byte[] bytes)
        {
            // Writes two uppercase hex digits per byte; cx advances twice per byte. For example,
            // {0x1F, 0xA0} gives "1FA0": 1 becomes '1', 15 becomes 15-10+0x41 = 'F', 10 becomes
            // 'A' and 0 becomes '0'. An empty array gives an empty string.
            char[] c = new char[bytes.Length * 2];
            byte b;

            for (int bx = 0, cx = 0; bx < bytes.Length; ++bx, ++cx)
            {
                b = (byte)(bytes[bx] >> 4);
                c[cx] = (char)(b > 9 ? b - 10 + 0x41 : b + 0x30);

                b = (byte)(bytes[bx] & 0x0F);
                c[++cx] = (char)(b > 9 ? b - 10 + 0x41 : b + 0x30);
            }

            return new string(c);
        }

        /// <summary>
        /// Download a message
        /// </summary>
        public byte[] DownloadMessage(string queueName, byte[] messageId = null, MQQueue queue = null)
        {
            // Browses, so the message stays on the queue. With no id it reads the first message;
            // with an id it reads the first message whose id matches. The body is decoded by
            // ReadMessage and its bytes are returned.
            CheckValidConnection();
            // A queue passed in by the caller is never closed here, while one opened here is
            // closed before returning.
            MQQueue openedQueue = queue == null ? GetAccessQueueForBrowse(queueName) : null;
            queue = queue ?? openedQueue;
            MQMessage queueMessage = null;

            try
            {
                if (messageId == null)
                {
                    MQGetMessageOptions gmo = new MQGetMessageOptions()
                    {
                        Options = MQC.MQGMO_BROWSE_FIRST
                    };

                    // MQMI_NONE as the id means the browse does not filter on message id.
                    queueMessage = new MQMessage()
                    {
                        MessageId = MQC.MQMI_NONE
                    };

                    queue.Get(queueMessage, gmo);
                }
                else
                {
                    MQGetMessageOptions gmo = new MQGetMessageOptions()
                    {
                        Options = MQC.MQGMO_BROWSE_FIRST,
                        MatchOptions = MQC.MQMO_MATCH_MSG_ID
                    };


                    queueMessage = new MQMessage()
                    {
                        MessageId = messageId
                    };

                    queue.Get(queueMessage, gmo);
                }
            }
            catch (Exception ex)
            {
                queueMessage = null;

                // The depth is looked up only for the log line, through QueueDepth and its own
                // inquiry handle. Failures of that lookup are ignored, so the original exception
                // is the one rethrown, and depth prints empty.
                int? queueDepth = null;
                try
                {
                    queueDepth = QueueDepth(queueName);
                }
                catch
                {
                }

                if (messageId == null)
                {
                    _log.Error(string.Format("Failed to find message to download first message from queue: {0}, depth: {1}", queueName, queueDepth), ex);
                }
                else
                {
                    _log.Error(string.Format("Failed to find message to download message id (in bytes): {0} from queue: {1}, depth: {2}", ToHexString(messageId), queueName, queueDepth), ex);
                }

                // The handle opened here is closed in this catch, because the finally below
                // belongs to the second try and is not reached when the get fails.
                if (openedQueue != null && openedQueue.IsOpen)
                {
                    openedQueue.Close();
                }

                throw;
            }

            try
            {
                if (queueMessage == null)
                {
                    throw new Exception("Message is not found, or does no longer exist on the queue: " + queueName);
                }

                Dictionary<string, byte[]> retVal = new Dictionary<string, byte[]>();

                // ReadMessage adds one entry keyed by the hex id. Exactly one entry returns its
                // bytes; any other count returns null.
                ReadMessage(retVal, queueName, queueMessage);

                if (retVal.Count == 1)
                {
                    var single = retVal.Single();
                    return single.Value;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                int? queueDepth = null;
                try
                {
                    // Same depth lookup as above, for decode failures. The finally still closes a
                    // handle opened by this call.
                    queueDepth = QueueDepth(queueName);
                }
                catch
                {
                }

                if (messageId == null)
                {
                    _log.Error(string.Format("Failed to download first message from queue: {0}, depth: {1}", queueName, queueDepth), ex);
                }
                else
                {
                    _log.Error(string.Format("Failed to download message id (in bytes): {0} from queue: {1}, depth: {2}", ToHexString(messageId), queueName, queueDepth), ex);
                }

                throw;
            }
            finally
            {
                if (openedQueue != null && openedQueue.IsOpen)
                {
                    openedQueue.Close();
                }
            }
        }

        /// <summary>
        /// Download all messages of a queue
        /// </summary>
        public Dictionary<string, byte[]> DownloadMessages(string queueName)
        {
            // Browses every message in queue order, first with BROWSE_FIRST and then BROWSE_NEXT,
            // until a get fails. An empty queue fails on the first get and returns an empty
            // dictionary. Bodies are keyed by hex message id, so a repeated id makes
            // Dictionary.Add throw ArgumentException. That exception is not an MQException and
            // leaves the method after the queue is closed.
            Dictionary<string, byte[]> retVal = new Dictionary<string, byte[]>();

            CheckValidConnection();
            MQQueue queue = _queueManager.AccessQueue(queueName, MQC.MQOO_BROWSE | MQC.MQOO_FAIL_IF_QUIESCING);

            try
            {
                MQGetMessageOptions gmoFirstMessage = new MQGetMessageOptions()
                {
                    Options = MQC.MQGMO_BROWSE_FIRST
                };

                // One message object is reused for every browse. Setting the ids to MQMI_NONE
                // keeps the ids of a previous read from being used as match values.
                MQMessage queueMessage = new MQMessage()
                {
                    Expiry = 30000,
                    Persistence = MQC.MQPER_NOT_PERSISTENT,
                    CorrelationId = MQC.MQMI_NONE,
                    MessageId = MQC.MQMI_NONE
                };

                queue.Get(queueMessage, gmoFirstMessage);
            
                ReadMessage(retVal, queueName, queueMessage);

                MQGetMessageOptions gmoOtherMessages = new MQGetMessageOptions()
                {
                    Options = MQC.MQGMO_BROWSE_NEXT
                };

                while (true)
                {
                    // Reset properties from previous operation
                    queueMessage.Expiry = 30000;
                    queueMessage.Persistence = MQC.MQPER_NOT_PERSISTENT;
                    queueMessage.CorrelationId = MQC.MQMI_NONE;
                    // Clearing the ids here is what lets BROWSE_NEXT move on to any next message
                    // instead of looking for one with the ids just read.
                    queueMessage.MessageId = MQC.MQMI_NONE;

                    // Browse the next message
                    queue.Get(queueMessage, gmoOtherMessages);
                    ReadMessage(retVal, queueName, queueMessage);
                }
            }
            catch (MQException ex)
            {
                // Any other reason becomes a plain Exception that carries only the queue name,
                // without the original exception.
                if (ex.ReasonCode != 2033) // no more messages
                {
                    throw new Exception("There is a problem to download messages from the queue: '" + queueName + "'");
                }
            }
            finally
            {
                // Always closes the handle opened by this method, whether the loop ended normally
                // or by an exception.
                queue.Close();
            }

            return retVal;
        }

        private void ReadMessage(Dictionary<string, byte[]> result, string queueName, MQMessage queueMessage)
        {
            // The id key is computed before the try so it can appear in the error log if decoding
            // fails.
            string currentMessageID = ToHexString(queueMessage.MessageId);

            try
            {
                byte[] currentMessageContent;

                // String, MD-extension, RFH, RFH2 and unformatted messages are all read as
                // MessageLength characters and re-encoded to UTF-8. Any other format is copied as
                // raw bytes.
                if (queueMessage.Format == MQC.MQFMT_STRING) 
                {
                    string contents = queueMessage.ReadString(queueMessage.MessageLength); // ReadStringExact, with Ccsid searches for UTF-16, but since it is UTF8 I use ReadString
                    currentMessageContent = Encoding.UTF8.GetBytes(contents);
                }
                else if (queueMessage.Format == MQC.MQFMT_MD_EXTENSION)
                {
                    _log.Warn("Found MQMD (message descriptor) extension, but will read message id (in bytes): " + currentMessageID + " from the Queue '" + queueName + "', format: " + queueMessage.Format + " as string since extension headers are not yet implemented");

                    string contents = queueMessage.ReadString(queueMessage.MessageLength); // ReadStringExact, with Ccsid searches for UTF-16, but since it is UTF8 I use ReadString
                    currentMessageContent = Encoding.UTF8.GetBytes(contents);
                }
                else if (queueMessage.Format == MQC.MQFMT_RF_HEADER)
                {
                    _log.Warn("Found MQ RFH header, but will read message id (in bytes): " + currentMessageID + " from the Queue '" + queueName + "', format: " + queueMessage.Format + " as string since extension headers are not yet implemented");
                    
                    string contents = queueMessage.ReadString(queueMessage.MessageLength); // ReadStringExact, with Ccsid searches for UTF-16, but since it is UTF8 I use ReadString
                    currentMessageContent = Encoding.UTF8.GetBytes(contents);
                }
                else if (queueMessage.Format == MQC.MQFMT_RF_HEADER_2)
                {
                    _log.Warn("Found MQ RFH2 header, but will read message id (in bytes): " + currentMessageID + " from the Queue '" + queueName + "', format: " + queueMessage.Format + " as string since extension headers are not yet implemented");

                    string contents = queueMessage.ReadString(queueMessage.MessageLength); // ReadStringExact, with Ccsid searches for UTF-16, but since it is UTF8 I use ReadString
                    currentMessageContent = Encoding.UTF8.GetBytes(contents);
                }
                else if (queueMessage.Format == MQC.MQFMT_NONE)
                {
                    _log.Warn("Found no format, will read message id (in bytes): " + currentMessageID + " from the Queue '" + queueName + "', format: " + queueMessage.Format + " as string since extension headers are not yet implemented");

                    string contents = queueMessage.ReadString(queueMessage.MessageLength); // ReadStringExact, with Ccsid searches for UTF-16, but since it is UTF8 I use ReadString
                    currentMessageContent = Encoding.UTF8.GetBytes(contents);
                }
                else
                {
                    currentMessageContent = queueMessage.ReadBytes(queueMessage.MessageLength);
                }

                // Add throws on a key already in the dictionary. That error is logged below and
                // rethrown to the caller.
                result.Add(currentMessageID, currentMessageContent);
            }
            catch (Exception ex)
            {
                _log.Error("Error reading the message id (in bytes): " + currentMessageID + " from the Queue '" + queueName + "', format: " + queueMessage.Format, ex);
                throw;
            }
        }

        /// <summary>
        /// Peek a message from queue 
        /// </summary>
        /// <param name="queueName">Queue name</param> 
        /// <returns>Message, or null when no message is available</returns>
        public MQMessage PeekMessage(string queueName, byte[] messageId = null)
        {
            // Opens its own browse handle and closes it in finally. Returns null when no message
            // is available, and a plain Exception naming the queue, and the hex id when one was
            // given, for any other MQ failure. The original exception is not attached.
            CheckValidConnection();
            MQMessage queueMessage = new MQMessage();
            MQGetMessageOptions getOptions = new MQGetMessageOptions(); // If you do not specify MQGMO_ACCEPT_TRUNCATED_MSG, MQGET does not return this message because it has insufficient buffer space
            MQQueue queue = null;

            try
            {
                queue = _queueManager.AccessQueue(queueName, MQC.MQOO_BROWSE | MQC.MQOO_FAIL_IF_QUIESCING);

                getOptions.Options = MQC.MQGMO_BROWSE_FIRST;
               
                // With an id, only a message with that exact id is browsed. Without one, the first
                // message on the queue is returned.
                if (messageId != null)
                {
                    getOptions.MatchOptions = MQC.MQMO_MATCH_MSG_ID;
                    queueMessage.MessageId = messageId;
                }

                // The get runs inside a CultureForThreadScope created with the invariant culture,
                // which is disposed when the block ends.
                using (new CultureForThreadScope(CultureInfo.InvariantCulture))
                {
                    queueMessage.Expiry = 30000;
                    queue.Get(queueMessage, getOptions); // throws MQRC_NO_MSG_AVAILABLE if there is no message
                }
            }
            catch (MQException ex)
            {
                if (ex.ReasonCode != MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    if (messageId == null)
                    {
                        throw new Exception("Failed to peek 1st message from queue '" + queueName + "'");
                    }
                    else
                    {
                        throw new Exception("Failed to peek message id (in bytes): " + ToHexString(messageId) + "' from queue '" + queueName + "'");
                    }
                }
                else
                {
                    queueMessage = null;
                }
            }
            finally
            {
                if (queue != null && queue.IsOpen)
                {
                    queue.Close();
                }
            }

            return queueMessage;
        }

        /// <summary>
        /// Get a message from queue 
        /// </summary>
        /// <param name="queueName">Queue name</param> 
        /// <returns>Message</returns>
        public MQMessage GetMessage(string queueName, MQQueue accessQueue = null, bool closeWhenDone = true)
        {
            // A plain destructive get with default options and no id filter. The handle is closed
            // afterwards unless closeWhenDone is false.
            return GetMessage(queueName, null, null, accessQueue, closeWhenDone);
        }

        /// <summary>
        /// Get a message from queue 
        /// </summary>
        /// <param name="queueName">Queue name</param> 
        /// <returns>Message</returns>
        public MQMessage GetMessage(string queueName, MQGetMessageOptions gmo, byte[] messageId = null, MQQueue accessQueue = null, bool closeWhenDone = true)
        {
            CheckValidConnection();
            // Removes the message from the queue. MQ exceptions, such as no message available, are
            // not caught and reach the caller.
            accessQueue = accessQueue ?? GetAccessQueueForGet(queueName);
            MQMessage queueMessage = new MQMessage();

            using (new CultureForThreadScope(CultureInfo.InvariantCulture))
            {
                try
                {
                    queueMessage.Expiry = 10000;
                    
                    // Without options but with an id, the get matches on that id. Supplied options
                    // are used as given, and the id is then not set on the message. With neither,
                    // the default get takes the next available message.
                    if (gmo == null && messageId != null)
                    {
                        gmo = new MQGetMessageOptions()
                        {
                            MatchOptions = MQC.MQMO_MATCH_MSG_ID
                        };

                        queueMessage.MessageId = messageId;

                        accessQueue.Get(queueMessage, gmo);
                    }
                    else if (gmo != null)
                    {
                        accessQueue.Get(queueMessage, gmo);
                    }
                    else
                    {
                        accessQueue.Get(queueMessage);
                    }
                }
                finally
                {
                    // Closes the handle whenever closeWhenDone is true, even one the caller passed
                    // in. Pass false to keep a reused handle open.
                    if (closeWhenDone && accessQueue != null && accessQueue.IsOpen)
                    {
                        accessQueue.Close();
                    }
                }
            }

            return queueMessage;
        }


        /// <summary>
        /// Finds a queue based on queueName provided and returns queue depth
        /// </summary>
        /// <param name="queueName">Queue name</param>
        /// <returns>Queue dept</returns>
        public int QueueDepth(string queueName, MQQueue accessQueue = null, bool closeWhenDone = true)
        {
            // There is no connection check of its own; GetAccessQueueForInquiry performs it when
            // no handle is passed. The handle is closed when closeWhenDone is true, including a
            // caller-supplied one.
            accessQueue = accessQueue ?? GetAccessQueueForInquiry(queueName);

            int queueDepth = accessQueue.CurrentDepth;

            if (closeWhenDone)
            {
                accessQueue.Close();
            }

            return queueDepth;
        }
        /// <summary>
        /// Returns an instance of the connected MQQueueManager.
        /// <para>Use this when you are confident in the use of the underlying API.</para>
        /// </summary>
        public MQQueueManager AdvancedQueueManager()
        {
            // Returns the field as it is: null before Connect, and the same object this handler
            // uses, so changes made through it affect this handler.
            return _queueManager;
        }


        /// <summary>
        /// Checks to ensure that the _queueManager field has been set.
        /// </summary>
        /// <exception cref="InvalidOperationException">Throws when the connection doesn't exist</exception>
        protected void CheckValidConnection()
        {
            // Tests only that a queue manager object is stored, not whether it is still connected.
            if (_queueManager == null)
            {
                throw new InvalidOperationException("You must invoke the Connect() method prior to calling this method");
            }
        }

        /// <summary>
        /// Closes the connection to the queue manager
        /// </summary>
        public void Disconnect()
        {
            // Close the connection to the queue manager
            if (_queueManager != null && _queueManager.IsConnected)
            {
                // Runs only when the stored queue manager reports itself connected. The field
                // keeps its object until Connect replaces it or Dispose clears it.
                _queueManager.Close();
                _queueManager.Disconnect();
            }
        }
    }
}
