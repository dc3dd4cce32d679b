using System;
namespace SapHana.Metadata
{
	internal sealed class MqttClient : ConnectionBase
	{
		private const int BROKER_DISCONNECTED = 0;
		private const int BROKER_WAIT_CONNACK = 1;
		private const int BROKER_CONNECTED = 2;

		private const int SEND_IDLE = 0;
		private const int SEND_BLOCKED = 1;
		private const int SEND_PENDING_FLUSH = 2;

		private const int ACTION_CONNECT = 0;
		private const int ACTION_PUBLISH = 1;
		private const int ACTION_SUBSCRIBE = 2;
		private const int ACTION_UNSUBSCRIBE = 3;
		private const int ACTION_DISCONNECT = 4;

		private const int CONNECT = 1;
		private const int CONNACK = 2;
		private const int PUBLISH = 3;
		private const int PUBACK = 4;
		private const int PUBREC = 5;
		private const int PUBREL = 6;
		private const int PUBCOMP = 7;
		private const int SUBACK = 9;
		private const int UNSUBACK = 11;
		private const int PINGREQ = 12;
		private const int PINGRESP = 13;
		private const int DISCONNECT = 14;

		private const int FLAGS_CLEAN_START = 0x02;
		private const int FLAGS_WILL_QOS = 0x18;
		private const int FLAGS_WILL_RETAIN = 0x20;
		private const int BIT1 = 0x01;

		private const int PROTOCOL_VERSION_3_1_1 = 4;
		private const int PROTOCOL_VERSION_5 = 5;

		private const int SECURE_PORT_DISABLED = 1883;
		private const int SECURE_PORT_ENABLED = 8883;

		private const int ALREADY_CONNECTED = 104;
		private const int Error_Operation_Would_Block = 135;
		private const int FUNCTION_TIMED_OUT = 201;
		private const int INVALID_VALUE = 202;
		private const int OP_INVALID = 212;
		private const int Fail_Connected_Broker = 500;
		private const int INVALID_QOS = 505;
		private const int SESSION_STATE_INVALID = 1117;
		private const int Conn_TCP_CLOSED = 1120;

		private const int SO_TIMEOUT = 60;
		private const int GENERAL_MIN_DELAY = 20;
		private const long RECONNECT_WAIT = 5000L;
		private const int RECONNECT_WAIT_CHUNK = 50;
		private const int PKT_ID_INVALID = -1;
		private const int VARIABLE_HEADER_SECTION_LEN_3_1_1 = 2;

		private const int MAX_LEN_BYTES = 4;
		private const int VARIABLE_LENGTH_CONTINUE = 128;
		private const int MASK_VARIABLE_LENGTH = 128;

		// Publication states.
		private const int OUTGOING_WAIT_PUBACK = 0;
		private const int OUTGOING_WAIT_PUBREC = 1;
		private const int OUTGOING_SEND_PUBREL = 2;
		private const int OUTGOING_WAIT_PUBCOMP = 3;
		private const int INCOMING_SEND_PUBACK = 5;
		private const int INCOMING_SEND_PUBREC = 6;
		private const int INCOMING_WAIT_PUBREL = 7;
		private const int INCOMING_SEND_PUBCOMP = 8;

		// Acknowledgement directions reported to the callbacks.
		private const int ACK_OUTGOING = 0;
		private const int ACK_INCOMING = 1;

		private const int LOG_LEVEL_INFO = 1;
		private const int LOG_LEVEL_WARN1 = 2;
		private const int LOG_LEVEL_ERROR = 3;
		private const int LOG_LEVEL_PACKET = 3;

		private const int MQTT_REASON_CODE_SUCCESS = 0x00;
		private const int MQTT_REASON_CODE_NO_MATCHING_SUBSCRIBERS = 0x10;
		private const int MQTT_REASON_CODE_NO_SUBSCRIPTION = 0x11;
		private const int MQTT_REASON_CODE_UNSPECIFIED = 0x80;
		private const int MQTT_REASON_CODE_IMPLEMENT_SPECIFIC_ERR = 0x83;
		private const int MQTT_REASON_CODE_NOT_AUTHORIZED = 0x87;
		private const int MQTT_REASON_CODE_INVALID_TOPIC_FILTER = 0x8F;
		private const int MQTT_REASON_CODE_INVALID_TOPIC_NAME = 0x90;
		private const int MQTT_REASON_CODE_PKT_ID_IN_USE = 0x91;
		private const int MQTT_REASON_CODE_PKT_ID_NOT_FOUND = 0x92;
		private const int MQTT_REASON_CODE_QUOTA_EXCEEDED = 0x97;
		private const int MQTT_REASON_CODE_PAYLOAD_FORMAT_INVALID = 0x99;
		private const int MQTT_REASON_CODE_SHARED_SUB_NOT_SUPPORT = 0x9E;
		private const int MQTT_REASON_CODE_SUB_ID_NOT_SUPPORT = 0xA1;
		private const int MQTT_REASON_CODE_WILDCARD_SUB_NOT_SUPPORT = 0xA2;

		private const int MQTT_PROPERTY_PAYLOAD_FORMAT_INDICATOR = 1;
		private const int MQTT_PROPERTY_MESSAGE_EXP_INTERVAL = 2;
		private const int MQTT_PROPERTY_CONTENT_TYPE = 3;
		private const int MQTT_PROPERTY_RESPONSE_TOPIC = 8;
		private const int MQTT_PROPERTY_CORRELATION_DATA = 9;
		private const int MQTT_PROPERTY_SUBSCRIPTION_IDENTIFIER = 11;
		private const int MQTT_PROPERTY_SESSION_EXP_INTERVAL = 17;
		private const int MQTT_PROPERTY_ASSIGNED_CLIENT_IDENTIFIER = 18;
		private const int MQTT_PROPERTY_SERVER_KEEP_ALIVE = 19;
		private const int MQTT_PROPERTY_AUTHENTICATION_METHOD = 21;
		private const int MQTT_PROPERTY_AUTHENTICATION_DATA = 22;
		private const int MQTT_PROPERTY_REQUEST_PROBLEM_INFORMATION = 23;
		private const int MQTT_PROPERTY_WILL_DELAY_INTERVAL = 24;
		private const int MQTT_PROPERTY_REQUEST_RESPONSE_INFORMATION = 25;
		private const int MQTT_PROPERTY_RESPONSE_INFORMATION = 26;
		private const int MQTT_PROPERTY_SERVER_REFERENCE = 28;
		private const int MQTT_PROPERTY_REASON_STR = 31;
		private const int MQTT_PROPERTY_RECEIVE_MAXIMUM = 33;
		private const int MQTT_PROPERTY_TOPIC_ALIAS_MAXIMUM = 34;
		private const int MQTT_PROPERTY_TOPIC_ALIAS = 35;
		private const int MQTT_PROPERTY_MAXIMUM_QOS = 36;
		private const int MQTT_PROPERTY_RETAIN_AVAILABLE = 37;
		private const int MQTT_PROPERTY_USER_PROPERTY = 38;
		private const int MQTT_PROPERTY_MAXIMUM_PKT_SIZE = 39;
		private const int MQTT_PROPERTY_WILDCARD_SUBSCRIPTION_AVAILABLE = 40;
		private const int MQTT_PROPERTY_SUBSCRIPTION_IDENTIFIER_AVAILABLE = 41;
		private const int MQTT_PROPERTY_SHARED_SUBSCRIPTION_AVAILABLE = 42;

		private int brokerState;
		private int outgoingState;
		private bool retain;
		private bool duplicate;
		private bool sessionPresent;
		private long lastReceivedAt;
		private long lastSentAt;
		private long pingSentAt;
		private bool autoReconnectMqtt;
		private bool autoReconnectEnabled;
		private int keepAliveInterval;
		private WebSocketTransport client;
		private bool isWebSocket;
		private int disconnectReasonCode;
		private int subscriptionIdentifier;
		private IMqttCallbacks mqttEvents;
		private DeferredDispatcher outgoingProcessor;
		private ByteBuffer incomingByteBuffer = new ByteBuffer();
		private ByteBuffer outgoingBuffer = new ByteBuffer();
		private ObjectList outgoingPackets = new ObjectList();
		private ObjectList incomingMessages = new ObjectList();
		private ObjectList outgoingCustomPackets = new ObjectList();
		private ObjectList outgoingMessages = new ObjectList();
		private PublishPacket incomingUserPropIdsVals = new PublishPacket(false, 0, false, "", 0, ConnectionContext.h);
		private PublishPacket userPropIdsVals = new PublishPacket(false, 0, false, "", 0, ConnectionContext.h);
		private int messageRetry = 1;
		private string topicDelimiter = ",";
		private string topicQoSes = "";
		private string sessionStateFile = "";
		private int republishInterval = 60;
		private int outgoingPacketId = -1;
		private string clientId = "";
		private string userName = "";
		private string password = "";
		private string willTopic = "";
		private string willMsg = "";
		private int flags = FLAGS_CLEAN_START;
		private int protoVersion = PROTOCOL_VERSION_3_1_1;
		private string clientName = "";
		private string brokerUrl = "";
		private StringList connPropIds = new StringList();
		private StringList connPropVals = new StringList();
		private StringList willPropIds = new StringList();
		private StringList willPropVals = new StringList();
		private StringList connAckPropIds = new StringList();
		private StringList connAckPropVals = new StringList();
		private StringList discPropIds = new StringList();
		private StringList discPropVals = new StringList();
		private StringList pubPropIds = new StringList();
		private StringList pubPropVals = new StringList();
		private string topicRAPArray = "";
		private string topicNLArray = "";
		private string topicRHArray = "";

		/// <summary>
		/// Initializes a new instance of the class. If the owner implements the callbacks, events are forwarded to it.
		/// </summary>
		/// <param name="owner">The owner object.</param>
		/// <param name="arg">The second argument passed to the base connection.</param>
        public MqttClient(object owner, object arg) : base(owner, arg)
		{
			if (owner is IMqttCallbacks) mqttEvents = (IMqttCallbacks)owner;
			outgoingProcessor = new DeferredDispatcher(this);
			client = new WebSocketTransport(this);
            this.W("UTF-8");
			qc(SECURE_PORT_DISABLED);
		}
		/// <summary>
		/// Specifies whether the session is fully connected.
		/// </summary>
		/// <returns>True if connected, false otherwise.</returns>
        public override bool IsConnected() { return brokerState == BROKER_CONNECTED && IsSocketConnected(); }
		/// <summary>
		/// Initiates or terminates a connection to the broker.
		/// </summary>
		/// <param name="connect">Connects if set to True, disconnects if set to False.</param>
        public void ToggleConnection(bool connect)
		{
			if (connect) ConnectTo(GetServerUri(), Jp());
			else if (IsConnected()) Logout();
		}
		/// <summary>
		/// Gets the client name.
		/// </summary>
		/// <returns>The client name.</returns>
		public string GetClientName()
		{
			return clientName;
		}
		/// <summary>
		/// Sets the URL parameter for connection to the broker.
		/// </summary>
		/// <param name="url">The URL.</param>
		public void SetServerUri(string url)
		{
			isWebSocket = url.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("ws://", StringComparison.Ordinal) || url.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("wss://", StringComparison.Ordinal);
			brokerUrl = url;
		}
		/// <summary>
		/// Gets the URL used to establish the current connection to the MQTT broker.
		/// </summary>
		/// <returns>The URL.</returns>
		public string GetServerUri()
		{
			return brokerUrl;
		}
		/// <summary>
		/// Gets the keep alive interval.
		/// </summary>
		/// <returns>The keep alive interval in seconds.</returns>
		public override int GetKeepAliveInterval()
		{
			return keepAliveInterval;
		}
		/// <summary>
		/// Sets the value of the keep alive interval.
		/// </summary>
		/// <param name="value">Keep alive interval value, in seconds.</param>
		public override void SetKeepAliveInterval(int value)
		{
			// Connect-time settings can be changed only while fully disconnected, including during
			// the wait for CONNACK.
			if (brokerState != BROKER_DISCONNECTED)
				throw new ArchiveException(OP_INVALID, "Cannot change KeepAliveInterval when already connected.");
			keepAliveInterval = value;
		}
		/// <summary>
		/// Gets the value of the 'Clean Session' flag.
		/// </summary>
		/// <returns>The value of the 'Clean Session' flag.</returns>
		public bool IsCleanSession()
		{
			// 0x02 is FLAGS_CLEAN_START, which is set by default.
			return (flags & 0x02) != 0;
		}
		/// <summary>
		/// Gets the value of the 'Will Retain' flag.
		/// </summary>
		/// <returns>The value of the 'Will Retain' flag.</returns>
		public bool IsWillRetain()
		{
			return (flags & 0x20) != 0;
		}
		/// <summary>
		/// Sets the value of the 'Will Retain' flag.
		/// </summary>
		/// <param name="value">The value of the 'Will Retain' flag.</param>
		/// If true, the 'Will Retain' flag is set to 0b1, otherwise it is set to 0b0.
		public void SetWillRetain(bool value)
		{
			if (brokerState != BROKER_DISCONNECTED)
				throw new ArchiveException(OP_INVALID, "You cannot change WillRetain when already connected.");
			if (value)
                flags |= FLAGS_WILL_RETAIN;
			else
				flags &= ~FLAGS_WILL_RETAIN;
		}
		/// <summary>
		/// Gets the Quality of Service (QoS) used for the Will message.
		/// </summary>
		/// <returns>The QoS value.</returns>
		public int GetWillQoS()
		{
			// The will QoS occupies bits 3–4. For example, flags 0x12 masked with 0x18 gives 0x10,
			// and shifting right by 3 gives QoS 2.
			return (flags & FLAGS_WILL_QOS) >> 3;
		}
		/// <summary>
		/// Sets the Quality of Service (QoS) to be used for the Will message.
		/// </summary>
		/// <param name="qos">The QoS value.</param>
		public void SetWillQoS(int qos)
		{
			if (brokerState != BROKER_DISCONNECTED)
				throw new ArchiveException(OP_INVALID, "You cannot change WillQoS when already connected.");
			ValidateQoS(qos);
			// Clear out the existing bits.
			flags &= ~FLAGS_WILL_QOS;
			// Set the new QoS bits.
			if (qos > 0x00)
				flags |= (qos << 3);
		}
		/// <summary>
		/// Specifies whether the session is ready for publication.
		/// </summary>
		/// <returns>True if ready, false otherwise.</returns>
		public override bool IsWritable()
		{
			return IsSocketWritable() && outgoingBuffer.u() == 0;
		}
		/// <summary>
		/// Specifies whether the MQTT version protocol used is 5.0.
		/// </summary>
		/// <returns>True if using version 5.0, false if using version 3.1.1.</returns>
		public bool IsMqtt5()
		{
			return protoVersion == PROTOCOL_VERSION_5;
		}
		/// <summary>
		/// Gets or sets the value of the given property.
		/// </summary>
		/// <param name="qt">Connection property.</param>
		/// <returns>The property value.</returns>
		protected internal override string GetOrSetOption(ArgumentReader qt)
		{
			if (qt.L("ProtocolVersion"))
			{ // uint8
				if (qt.J())
					return protoVersion + "";
			}
			else if (qt.L("WillQoS"))
			{ // int
				if (qt.J())
					return GetWillQoS() + "";
				else
					SetWillQoS(qt.H());
			}
			else if (qt.L("WillRetain"))
			{ // bool
				if (qt.J())
					return "" + IsWillRetain();
				else
					SetWillRetain(qt.A());
			}
			else if (qt.L("Retain"))
			{ // bool
				if (qt.J())
					return "" + retain;
				else
					retain = qt.A();
			}
			else if (qt.L("Duplicate"))
			{ // bool
				if (qt.J())
					return "" + duplicate;
				else
					duplicate = qt.A();
			}
			else if (qt.L("SessionPresent"))
			{ // bool
				if (qt.J() && IsConnected())
					return "" + sessionPresent;
			}
			else if (qt.L("TopicDelimiter"))
			{ // String
				if (qt.J())
					return topicDelimiter ?? "";
				else
					topicDelimiter = qt.G();
			}
			else if (qt.L("TopicQoSArray"))
			{ // String
				if (qt.J())
					return topicQoSes ?? "";
				else
					topicQoSes = qt.G();
			}
			else if (qt.L("LogLevel"))
			{ // int
				if (qt.J())
					return "" + GetLogLevel();
				else
					SetLogLevel(qt.H());
			}
			else if (qt.L("AutoReconnect"))
			{ // bool
				if (qt.J())
					return "" + autoReconnectMqtt;
				else
					autoReconnectMqtt = qt.A();
			}
			else if (qt.L("SessionStateFile"))
			{ // string
				if (qt.J())
					return sessionStateFile ?? "";
				else
					sessionStateFile = qt.G();
			}
			else if (qt.L("RepublishInterval"))
			{ // int
				if (qt.J())
					return republishInterval + "";
				else
				{
					republishInterval = qt.H();
					// A negative value resets the republish interval to 0.
					if (republishInterval < 0)
					{
						republishInterval = 0;
					}
				}
			}
			else if (qt.L("SendCustomPacket"))
			{ // void
				if (!qt.J())
                {
                    // The setting text is turned into raw bytes and sent as one packet with no
                    // further framing.
                    MqttPacket pkt = new MqttPacket(StringUtil2.RJ(qt.q()));
                    SendPacket(pkt);
				}
			}
			else if (qt.L("OutgoingPacketId") && qt.J())
			{ // Int32
				return outgoingPacketId + "";
			}
			else if (qt.L("ConnectProperties"))
			{ // String
				if (qt.J())
					return readMqttStringProps(connPropIds, connPropVals);
				else
                    convertUserPropertiesToMqttProp(qt.G(), connPropIds, connPropVals);
            }
			else if (qt.L("ConnAckProperties") && qt.J())
			{ // String
				return readMqttStringProps(connAckPropIds, connAckPropVals);
			}
			else if (qt.L("DisconnectProperties"))
			{ // String
				if (qt.J())
					return readMqttStringProps(discPropIds, discPropVals);
				else
                    convertUserPropertiesToMqttProp(qt.G(), discPropIds, discPropVals);
            }
			else if (qt.L("DisconnectReasonCode"))
			{ // int
				if (qt.J())
					return disconnectReasonCode + "";
				else
					disconnectReasonCode = qt.H();
			}
			else if (qt.L("WillProperties"))
			{ // String
				if (qt.J())
					return readMqttStringProps(willPropIds, willPropVals);
				else
					convertUserPropertiesToMqttProp(qt.G(), willPropIds, willPropVals);
			}
			else if (qt.L("SubscriptionIdentifier"))
			{ // int
				if (qt.J())
					return subscriptionIdentifier + "";
				else
					subscriptionIdentifier = qt.H();
			}
			else if (qt.L("TopicNLArray"))
			{ // String
				if (qt.J())
					return topicNLArray;
				else
					topicNLArray = qt.G();
			}
			else if (qt.L("TopicRAPArray"))
			{ // String
				if (qt.J())
					return topicRAPArray;
				else
					topicRAPArray = qt.G();
			}
			else if (qt.L("TopicRHArray"))
			{ // String
				if (qt.J())
					return topicRHArray;
				else
					topicRHArray = qt.G();
			}
			else if (qt.L("OutgoingMessageProperties"))
			{ // String
				if (qt.J())
					return readMqttStringProps(pubPropIds, pubPropVals);
				else
                    convertUserPropertiesToMqttProp(qt.G(), pubPropIds, pubPropVals);
            }
            // MQTT properties: Client's limitation
            else if (qt.L("ClientTopicAliasMax"))
			{ // uint16
				if (qt.J())
				{
					int i = GetMqttPropertyIndex(connPropIds, "ClientTopicAliasMax");
					if (i < 0) return 0 + "";
					return connPropVals.W(i);
				}
				else
				{
					UpdateMqttPropertiesMember(connPropIds, connPropVals, "ClientTopicAliasMax", qt.H() + "");
				}
			}
			// MQTT properties: Server's limitation
			else if (qt.L("ServerTopicAliasMax"))
			{ // uint16
				if (qt.J())
				{
					int i = GetMqttPropertyIndex(connAckPropIds, "ServerTopicAliasMax");
					if (i < 0) return 0 + "";
					return connAckPropVals.W(i);
				}
				else
				{
					UpdateMqttPropertiesMember(connAckPropIds, connAckPropVals, "ServerTopicAliasMax", qt.H() + "");
				}
			}
			else if (qt.L("ResponseTopic"))
			{ // String
				if (qt.J())
				{
					int i = GetMqttPropertyIndex(pubPropIds, "ResponseTopic");
					if (i < 0) return "";
					return pubPropVals.W(i);
				}
				else
				{
					UpdateMqttPropertiesMember(pubPropIds, pubPropVals, "ResponseTopic", qt.G());
				}
			}
			// MQTT properties: Common
			else if (qt.L("SessionExpInterval"))
			{ // uint32
				if (qt.J())
				{
					int i = GetMqttPropertyIndex(connPropIds, "SessionExpInterval");
					if (i < 0) return "";
					return connPropVals.W(i);
				}
				else
				{
					UpdateMqttPropertiesMember(connPropIds, connPropVals, "SessionExpInterval", qt.H() + "");
				}
			}
			else if (qt.L("TopicAlias"))
			{ // uint16
				if (qt.J())
				{
					int i = GetMqttPropertyIndex(pubPropIds, "TopicAlias");
					if (i < 0) return 0 + "";
					return pubPropVals.W(i);
				}
				else
				{
					UpdateMqttPropertiesMember(pubPropIds, pubPropVals, "TopicAlias", qt.H() + "");
				}
			}
			// User Properties
			else if (qt.L("OutgoingUserPropCount"))
			{ // int
				// Setting the count resizes both the name list and the value list together, so
				// their indexes stay aligned.
				StringList propId = new StringList();
				StringList propVal = new StringList();
				userPropIdsVals.L(propId, propVal);

				if (qt.J())
					return propId.K() + "";
				propId.i(qt.H());
				propVal.i(qt.H());

				userPropIdsVals.J(propId, propVal);
			}
			else if (qt.L("OutgoingUserPropName"))
			{ // string
				StringList propId = new StringList();
				StringList propVal = new StringList();
				userPropIdsVals.L(propId, propVal);

				if (qt.J())
					return propId.W(qt.L());
				propId.xT(qt.L(), qt.G());

				userPropIdsVals.J(propId, propVal);
			}
			else if (qt.L("OutgoingUserPropValue"))
			{ // string
				StringList propId = new StringList();
				StringList propVal = new StringList();
				userPropIdsVals.L(propId, propVal);

				if (qt.J())
					return propVal.W(qt.L());
				propVal.xT(qt.L(), qt.G());

				userPropIdsVals.J(propId, propVal);
			}
			else if (qt.L("IncomingUserPropCount") && qt.J())
			{ // int
				StringList propId = new StringList();
				StringList propVal = new StringList();
				incomingUserPropIdsVals.L(propId, propVal);

				return propId.K() + "";
			}
			else if (qt.L("IncomingUserPropName") && qt.J())
			{ // string
				StringList propId = new StringList();
				StringList propVal = new StringList();
				incomingUserPropIdsVals.L(propId, propVal);

				return propId.W(qt.L());
			}
			else if (qt.L("IncomingUserPropValue") && qt.J())
			{ // string
				StringList propId = new StringList();
				StringList propVal = new StringList();
				incomingUserPropIdsVals.L(propId, propVal);

				return propVal.W(qt.L());
			}
			else
			{
				// Settings not handled here go to the web-socket transport or the base connection,
				// depending on the URL scheme.
				return isWebSocket ? client.lr(qt) : base.GetOrSetOption(qt);
			}
			return "";
		}
		/// <summary>
		/// Sets the connection to initial state.
		/// </summary>
		public override void ResetToDefaults()
		{
			base.ResetToDefaults();
			// The defaults are a clean session, keep-alive 0, and protocol 3.1.1. Queued packets
			// are dropped along with the session state.
			flags = FLAGS_CLEAN_START;
			keepAliveInterval = 0;
			protoVersion = PROTOCOL_VERSION_3_1_1;
            clientId = "";
            userName = "";
            password = "";
            willTopic = "";
            willMsg = "";
			messageRetry = 1;
			retain = false;
			duplicate = false;
			topicDelimiter = ",";
			topicQoSes = "";
			outgoingPackets.Clear();
			incomingMessages.Clear();
			outgoingCustomPackets.Clear();
			outgoingMessages.Clear();
			autoReconnectMqtt = false;
			sessionStateFile = "";
			isWebSocket = false;
			// A new transport instance is created, so no web-socket settings carry over from
			// before the reset.
			client = new WebSocketTransport(this);
			republishInterval = 60;
			clientName = "";
			brokerUrl = "";
            this.W("UTF-8");

			outgoingPacketId = -1;
			qc(SECURE_PORT_DISABLED);

			connPropIds.P(); connPropVals.P(); willPropIds.P(); willPropVals.P();
			connAckPropIds.P(); connAckPropVals.P(); discPropIds.P(); discPropVals.P();
			pubPropIds.P(); pubPropVals.P();

			disconnectReasonCode = 0;
			subscriptionIdentifier = 0;
			topicRAPArray = ""; topicNLArray = ""; topicRHArray = ""; 

			ResetSessionState();
		}
		/// <summary>
		/// Resets the session to a disconnected state.
		/// </summary>
		private void ResetSessionState()
		{
			sessionPresent = false;
			brokerState = BROKER_DISCONNECTED;
			incomingByteBuffer.i();
			lastReceivedAt = 0;
			lastSentAt = 0;
			pingSentAt = 0;
			autoReconnectEnabled = false;
			outgoingBuffer.i();
			outgoingState = SEND_IDLE;
		}

		/// <summary>
		/// Disconnects if connected and releases the internal resources.
		/// </summary>
        public override void CloseConnection()
		{
			// Disconnect errors are ignored so the cleanup call below always runs.
			lock (this.SyncRoot)
			{
				try
				{
					ToggleConnection(false);
				}
				catch (ArchiveException)
				{
				}
				xp();
			}
		}
		/// <summary>
		/// Connects to the session.
		/// </summary>
        public override void Connect()
		{
			ConnectTo(GetServerUri(), Jp());
		}
		/// <summary>
		/// Connects to the session.
		/// </summary>
		/// <param name="brokerUrl">The URL to connect.</param>
		/// <param name="brokerPort">The port number to connect.</param>
        public override void ConnectTo(string brokerUrl, int brokerPort)
		{
			autoReconnectEnabled = false;
			SetServerUri(brokerUrl);
			qc(brokerPort);
			PerformAction(ACTION_CONNECT, CreateConnectPacket());
		}
		/// <summary>
		/// Disconnects from the session.
		/// </summary>
        public override void Logout()
		{
			autoReconnectEnabled = false;
			PerformAction(ACTION_DISCONNECT, CreateDisconnectPacket());
		}
		/// <summary>
		/// Modifies the port to be secure prior to connecting, if necessary.
		/// </summary>
        public override void SwitchTlsPort()
		{
			// Only the two default ports are swapped when TLS is toggled. A custom port is left
			// unchanged.
			if (ye() && Jp() == SECURE_PORT_DISABLED)
			{
				qc(SECURE_PORT_ENABLED);
			}

			if (!ye() && Jp() == SECURE_PORT_ENABLED)
			{
				qc(SECURE_PORT_DISABLED);
			}
		}
		/// <summary>
        /// Processes the received bytes and handles each complete packet.
        /// </summary>
        /// <param name="incoming">The incoming bytes.</param>
        /// <param name="requestAlias">Not used.</param>
        public override void ProcessResponseData(byte[] incoming, bool requestAlias)
		{
			// Append to the existing, yet-to-be-processed bytes (if any).
			incomingByteBuffer.m(incoming);

			MqttPacket packet = null;
			// Packets are parsed for as long as complete ones remain. An incomplete tail stays in
			// incomingByteBuffer for the next read.
			while ((packet = MqttPacket.z(incomingByteBuffer)) != null)
			{
				HandlePacket(packet);
			}
		}

		/// <summary>
		/// Reports the result of a connection attempt.
		/// </summary>
		/// <param name="pktId">The result code.</param>
		/// <param name="reasonName">The result description.</param>
        public override void OnConnectResult(int pktId, string reasonName)
		{
			if (mqttEvents != null)
			{
				// A success report is dropped until the CONNACK has been processed. The connect
				// path reports success again once IsConnected is true.
				if (pktId == 0 && reasonName.Equals("OK") && !IsConnected())
					return;
				mqttEvents.wT(pktId, reasonName);
			}
		}

		/// <summary>
        /// Reports a change of the connection state.
        /// </summary>
        /// <param name="message">Human readable string describing the event.</param>
        /// <param name="reasonCode">The reason code.</param>
        /// <param name="reasonName">The reason description.</param>
        /// <param name="cause">The cause of the event.</param>
        public override void OnConnectionLog(string message, int reasonCode, string reasonName, string cause)
		{
			if (mqttEvents != null)
			{
				mqttEvents.cZ(message, reasonCode, reasonName);
			}
		}
		/// <summary>
		/// Resets the session state and reports the lost connection.
		/// </summary>
        public override void OnConnectionLost(int reasonCode, string reasonName)
		{
            // The session state is reset before the callback, so the handler sees a disconnected
            // client.
            ResetSessionState();
			if (mqttEvents != null)
			{
                mqttEvents.wp(reasonCode, reasonName);
			}
		}
		/// <summary>
		/// Reports an error.
		/// </summary>
		/// <param name="reasonCode">The reason code.</param>
		/// <param name="errorMsg">Reason for the error.</param>
        public override void OnError(int reasonCode, string errorMsg)
		{
			if (mqttEvents != null)
			{
                mqttEvents.ww(reasonCode, errorMsg);
			}
		}
		/// <summary>
		/// Called when the transport is ready for more data. If leftover bytes remain after a blocked send,
		/// they are marked for flushing; otherwise a ready event is fired.
		/// </summary>
        public override void OnDrained()
		{
			// A flush that is still pending suppresses the ready event. The event fires only once
			// outgoingBuffer is empty.
			if (outgoingBuffer.u() > 0)
			{
				// Only a blocked send moves to SEND_PENDING_FLUSH. Other states are left alone.
				if (outgoingState == SEND_BLOCKED)
					outgoingState = SEND_PENDING_FLUSH;
				return;
			}
			if (mqttEvents != null)
			{
				mqttEvents.dM();
			}
		}
		/// <summary>
		/// Fires a log event.
		/// </summary>
        public override void NotifyLog(int logLevel, string message, string eventName)
		{
			if (mqttEvents != null)
			{
				mqttEvents.Qb(logLevel, message, eventName);
			}
		}
		/// <summary>
		/// Fires a received publication message.
		/// </summary>
		/// <param name="id">The id of the message.</param>
		/// <param name="topic">The topic name.</param>
		/// <param name="qos">The QoS value.</param>
		/// <param name="payload">The message payload.</param>
		/// <param name="duplicate">If this is a duplicate message.</param>
		/// <param name="retained">If the message was retained.</param>
		public void DispatchPublish(int id, string topic, int qos, byte[] payload,
                                bool duplicate, bool retained)
		{
			// A call made off the dispatcher's thread is queued, and the caller then waits for
			// delivery. Callbacks therefore always run on one thread.
			if (bqm != null &&
				ReaderFactory.C() != bqm)
			{
				outgoingProcessor.i(id, topic, qos, payload, duplicate, retained);
				WaitForPendingDispatch();
			}
			else if (mqttEvents != null)
			{
				mqttEvents.aT(id, topic, qos, payload, duplicate, retained);
			}
		}
		/// <summary>
		/// Fires a subscribe result.
		/// </summary>
		/// <param name="topic">The topic name.</param>
		/// <param name="qos">The QoS value.</param>
		/// <param name="reasonCode">The reason code.</param>
        public void NotifySubscribed(string topic, int qos, int reasonCode)
		{
			if (bqm != null &&
				ReaderFactory.C() != bqm)
			{
				outgoingProcessor.i(topic, qos, reasonCode);
				WaitForPendingDispatch();
			}
			else if (mqttEvents != null)
			{
				mqttEvents.Qa(topic, qos, reasonCode);
			}
		}
		/// <summary>
		/// Fires an unsubscribe result.
		/// </summary>
		/// <param name="topic">The topic name.</param>
		/// <param name="reasonCode">The reason code.</param>
        public void NotifyUnsubscribed(string topic, int reasonCode)
		{
			if (bqm != null &&
				ReaderFactory.C() != bqm)
			{
				outgoingProcessor.i(topic, reasonCode);
				WaitForPendingDispatch();
			}
			else if (mqttEvents != null)
			{
				mqttEvents.wf(topic, reasonCode);
			}
		}
		/// <summary>
		/// Fires a packet acknowledgement event.
		/// </summary>
		/// <param name="id">The id of the message.</param>
		/// <param name="type">The acknowledgement direction.</param>
		/// <param name="packetIndex">The index of the message in its queue.</param>
		/// <param name="reasonCode">The reason code.</param>
        public void DispatchPacketAck(int id, int type, int packetIndex, int reasonCode)
		{
			if (bqm != null &&
				ReaderFactory.C() != bqm)
			{
				outgoingProcessor.i(id, type, packetIndex, reasonCode);
				WaitForPendingDispatch();
			}
			else if (mqttEvents != null)
			{
				mqttEvents.Mx(id, type, packetIndex, reasonCode);
			}
		}
		/// <summary>
		/// Fires a publish complete message.
		/// </summary>
		/// <param name="id">The id of the message.</param>
		/// <param name="topic">The topic name.</param>
		/// <param name="qos">The QoS value.</param>
		/// <param name="payload">The message payload.</param>
		/// <param name="duplicate">If this is a duplicate message.</param>
		/// <param name="retained">If the message was retained.</param>
		public void DispatchMessage(int id, string topic, int qos, byte[] payload,
                                bool duplicate, bool retained)
		{
			if (bqm != null &&
				ReaderFactory.C() != bqm)
			{
				outgoingProcessor.q(id, topic, qos, payload, duplicate, retained);
				WaitForPendingDispatch();
			}
			else if (mqttEvents != null)
			{
				mqttEvents.ap(id, topic, qos, payload, duplicate, retained);
			}
		}
        /// <summary>
		/// Waits until the dispatcher has delivered the queued events.
		/// </summary>
		protected internal override void WaitForPendingDispatch()
		{
			// The lock is released once up front, then the wait polls in GENERAL_MIN_DELAY (20 ms)
			// steps until the queue empties or stops.
			ReaderFactory.v(this.SyncRoot);
			while (hpk == null
				&& !outgoingProcessor.q())
			{
				ReaderFactory.m(this.SyncRoot, GENERAL_MIN_DELAY);
			}
		}
		/// <summary>
		/// Processes new packets (called by the Session).
		/// </summary>
		internal override void ProcessLoop(int timeoutMs)
		{
			try
			{
				ProcessTransport(timeoutMs);
			}
			catch (ArchiveException ex)
			{
				// Handle any reconnection which may be needed.
				if (autoReconnectEnabled && autoReconnectMqtt)
				{
                    OnError(ex.H(), ex.L());
					Reconnect();
				}
				else
				{
					throw ex;
				}
			}
			finally
			{
				// Events queued while the transport was processed are delivered when this loop
				// runs on the dispatcher's thread.
				if (ReaderFactory.C() == bqm)
				{
					outgoingProcessor.i();
				}
			}

			// Re-acquire the exclusive lock for bookkeeping tasks.
			lock (this.SyncRoot)
			{
				if (IsConnected())
				{
					bool isDisconnected = false;
					// The pending tail is flushed before keep-alive and republish run, so those
					// new packets are not queued behind unsent bytes.
					if (outgoingState == SEND_PENDING_FLUSH)
					{
						try
						{
							FlushOutgoingBuffer(); //send rest data has not been sent
						}
						catch (System.Exception)
						{
							isDisconnected = true;
							// Only a would-block that kept the unsent tail waits for the next flush.
							// Any other failure lost the bytes, so it reaches the caller.
							if (outgoingBuffer.u() == 0)
							{
								throw;
							}
						}
						if (isDisconnected == false)
						{
							// The drained notification and the reset to SEND_IDLE happen only when
							// the flush did not throw. Otherwise the keep-alive and republish
							// steps below are skipped for this pass.
							OnDrained();
							outgoingState = SEND_IDLE;
						}
					}
					// A keep-alive interval of 0 turns off both the ping and the ping timeout.
					if (GetKeepAliveInterval() > 0 && !isDisconnected)
					{
						long time = ArrayUtil.W();

						/* Send a PINGREQ if nothing was received (and no ping is pending) or nothing was sent within the keep alive interval.
						 * A ping sent while one is pending keeps the time of the first, so the timeout below still runs. */
						if ((pingSentAt == 0 && (time - lastReceivedAt) > (GetKeepAliveInterval() * 1000))
							|| (time - lastSentAt) > (GetKeepAliveInterval() * 1000))
						{
							SendPacket(new MqttPacket(PINGREQ));
							if (pingSentAt == 0)
							{
								pingSentAt = time;
							}
						}

						/* If the PINGRESP does not arrive within the keep alive interval,
						 * assume the connection is dead, and disconnect. */
						if (pingSentAt > 0 && ((time - pingSentAt) > (GetKeepAliveInterval() * 1000)))
						{
							Logout();
							throw new ArchiveException(FUNCTION_TIMED_OUT,
								"MQTT server failed to send PINGRESP within " + GetKeepAliveInterval() + " seconds.");
						}

					}
					/* Republish any QoS 1 or 2 messages that haven't been acknowledged within the
					 * past republishInterval seconds. */
					if (republishInterval > 0 && !isDisconnected && !IsMqtt5())
					{
						// This is the cutoff in the same millisecond clock. With the default 60
						// the cutoff is now minus 60000, and packets that compare below it are
						// resent. Under MQTT 5 this step is skipped entirely.
						long time = ArrayUtil.W() - republishInterval * 1000;
						for (int i = 0; i < outgoingPackets.Count; i++)
						{
							PublishPacket msg = (PublishPacket)outgoingPackets[i];
							if (time > msg.q())
							{
								Republish(msg, "RepublishInterval expired: ");
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Connects/disconnects from the session, or sends a publish/subscribe/unsubscribe packet.
		/// </summary>
        private void PerformAction(int action, MqttPacket initPkt)
		{
			lock (this.SyncRoot)
			{
				CheckTransport();
				switch (action)
				{
					case ACTION_CONNECT:
						if (brokerState == BROKER_CONNECTED)
						{
							throw new ArchiveException(ALREADY_CONNECTED,
								"Already connected. To reconnect, close the current connection first.");
						}
						// The socket timeout is replaced just for the connect handshake. The
						// finally block restores the saved value on both success and failure.
						int currentSoTimeout = xl();
						if (kM() > 0)
						{
							po(kM());
						}
						else if (xl() == 0)
						{
							// When no timeout of any kind is set, the handshake uses SO_TIMEOUT
							// (60), so it does not wait without limit.
							po(SO_TIMEOUT);
						}

						try
						{
                            OpenTransport(true);
							brokerState = BROKER_WAIT_CONNACK;
							SendPacket(initPkt);
							// The caller blocks here until a CONNACK switches brokerState to
							// BROKER_CONNECTED. A socket that closes while waiting ends the loop
							// with Conn_TCP_CLOSED.
							while (!IsConnected())
							{
								this.DoEvents();
								if(!IsSocketConnected()) 
								{
									throw new ArchiveException(Conn_TCP_CLOSED, "Connection dropped by remote host.");
								}
							}

							OnConnectionLog("Connected to MQTT server.", 0, "OK", "");
							OnConnectResult(0, "OK");
							
							// Automatic reconnect is allowed only after a completed handshake. A
							// failed first connect is therefore never retried by ProcessLoop.
							autoReconnectEnabled = true;
							po(currentSoTimeout);
							// After every successful connect, unacknowledged QoS 1 and QoS 2
							// publications are resent, and this call blocks until the queue is
							// empty.
							ResendOutgoingMessages();
						}
						catch (ArchiveException ex)
						{
							// The state goes back to disconnected before rethrowing, so a later
							// connect attempt is not rejected with ALREADY_CONNECTED.
							brokerState = BROKER_DISCONNECTED;
							OnConnectionLog("Disconnected from MQTT server.", ex.H(), ex.L(), "");
							throw ex;
						}
						finally
						{
							po(currentSoTimeout);
						}
						break;
					case ACTION_DISCONNECT:
						if (IsConnected())
						{
							// The DISCONNECT packet must be written before the transport is
							// closed, or it would never reach the broker.
							SendPacket(initPkt);
                            OpenTransport(false);
							brokerState = BROKER_DISCONNECTED;
							OnConnectionLog("Disconnected from MQTT server.", 0, "OK", "");
						}
						break;
					case ACTION_PUBLISH:
						if (!IsConnected())
						{
							throw new ArchiveException(SESSION_STATE_INVALID, "Action impossible while not connected.");
						}
						SendPacket(initPkt);
						// Non-zero QoS packets stay in outgoingPackets until their final
						// acknowledgement removes them.
						if (initPkt.t() > 0)
						{ // non-zero Qos, publication packets added to the back of their respective queues
							((PublishPacket)initPkt).L(OUTGOING_WAIT_PUBACK + (initPkt.t() == 2 ? 1 : 0));
							outgoingPackets.Add(initPkt);
							outgoingPacketId = initPkt.G();
							// With a blocking timeout the publish call returns only after every
							// queued publication, not just this one, is acknowledged.
							if (xl() > 0)
							{// With a blocking timeout, wait until all queued messages are acknowledged
								while (outgoingPackets.Count > 0)
								{
									this.DoEvents();
								}
							}
						}
						else
						{ // QoS 0: report completion right away
							PublishPacket bigPkt = (PublishPacket)initPkt;
							// A QoS 0 publish has no packet id. -1 is reported, which no real
							// packet can use.
							outgoingPacketId = -1;
							DispatchMessage(PKT_ID_INVALID, bigPkt.L(), ((MqttPacket)bigPkt).t(),
                                bigPkt.G(), bigPkt.t(), bigPkt.J());
						}
						break;
					case ACTION_SUBSCRIBE:
						if (!IsConnected())
						{
							throw new ArchiveException(SESSION_STATE_INVALID, "Action impossible while not connected.");
						}
						SendPacket(initPkt);
						// Subscribe and unsubscribe packets share outgoingCustomPackets and are
						// matched by packet id when SUBACK or UNSUBACK arrives.
						outgoingCustomPackets.Add(initPkt);
						if (xl() > 0)
						{
							while (outgoingCustomPackets.Count > 0)
							{
								this.DoEvents();
							}
						}
						break;
					case ACTION_UNSUBSCRIBE:
						if (!IsConnected())
						{
							throw new ArchiveException(SESSION_STATE_INVALID, "Action impossible while not connected.");
						}
						SendPacket(initPkt);
						outgoingCustomPackets.Add(initPkt);
						if (xl() > 0)
						{
							while (outgoingCustomPackets.Count > 0)
							{
								this.DoEvents();
							}
						}
						break;
					default:
                        break;
				}
			}
		}
		/// <summary>
		/// Sends the provided packet; bytes that could not be sent are kept in the send buffer.
		/// </summary>
		/// <param name="pkt">The packet to send.</param>
        private void SendPacket(MqttPacket pkt)
		{
			lock (this.SyncRoot)
			{
				// Send out the leftover bytes as quickly as we can.
				if (outgoingBuffer.u() > 0)
				{
					FlushOutgoingBuffer();
				}
				if (IsMqtt5())
				{
					CheckServerLimits(pkt);
				}
				// Send the message.
				try
				{
					SendBytes(pkt.dj());
				}
				catch (ArchiveException ex)
				{
					// The remainder is buffered only if part of the packet already went out. A
					// would-block with zero bytes sent is rethrown like any other failure, so no
					// half-written packet is ever left unrecorded.
					if (ex.H() == Error_Operation_Would_Block && GetBytesSent() > 0)
					{
						// Only the unsent tail is kept. If 10 of 25 bytes were sent, the 15 bytes
						// starting at offset 10 stay in outgoingBuffer until FlushOutgoingBuffer
						// sends them.
						outgoingBuffer.J(pkt.dj(), GetBytesSent(), pkt.dj().Length);
						LogInfo("TCP would block. " + GetBytesSent() + " out of " + pkt.dj().Length + " bytes sent successfully.");
						// SEND_BLOCKED is turned into SEND_PENDING_FLUSH only by OnDrained.
						// ProcessLoop flushes only in that later state.
						outgoingState = SEND_BLOCKED;
					}
					else
					{
						LogError("Failed to send packet.", "Packet");
						throw ex;
					}
				}
                
				// Update the keepalive ping timer.
                if(GetKeepAliveInterval() > 0)
				    lastSentAt = ArrayUtil.W();
				// Every packet that is sent is traced, including one only partly written.
				TracePacket(pkt, true);
			}
		}
		/// <summary>
		/// Processes the provided incoming packet.
		/// </summary>
		/// <param name="incoming">The packet to process.</param>
		private void HandlePacket(MqttPacket incoming)
		{
			// Update the keepalive ping timer.
			if (GetKeepAliveInterval() > 0)
			{
				// Any incoming packet, not just PINGRESP, counts as activity for the keep-alive
				// check.
				lastReceivedAt = ArrayUtil.W();
			}
			TracePacket(incoming, false);

			lock (this.SyncRoot)
			{
				try
				{
					if (IsMqtt5())
					{
						CheckClientLimits(incoming);
					}
					int type = incoming.L();
					// Extract the type and message id.
					switch (type)
					{
						case CONNACK:
							// A CONNACK is accepted only while waiting for it. A second CONNACK on
							// a live session is treated as an error.
							if (brokerState == BROKER_WAIT_CONNACK)
							{

								// See if the clean session has been persisted on the server.
								sessionPresent = (incoming.H() & 0x1) == 0x1;

								// 0x00 - Connection accepted; all others are errors.
								int returnCode = incoming.H() & 0xFF;
								// Any non-zero return code fails the connect. The message text
								// depends on the protocol version, because 3.1.1 and 5 number
								// their codes differently.
								if (returnCode != 0x00)
								{
									brokerState = BROKER_DISCONNECTED;
									throw new ArchiveException(Fail_Connected_Broker,
										IsMqtt5() ? GetConnectReasonMessage(returnCode) : GetConnectReturnCodeMessage(returnCode));
								}
								if (IsMqtt5())
								{
									int length = incoming.vL();
									ReadProperties(incoming.B(length), connAckPropIds, connAckPropVals);
									// The broker's TopicAliasMaximum is renamed to
									// ServerTopicAliasMax. This is the name the
									// ServerTopicAliasMax setting looks up.
									int topicAlias = GetMqttPropertyIndex(connAckPropIds, "TopicAliasMaximum"); 
									if (topicAlias >= 0)
									{
										connAckPropIds.xT(topicAlias, "ServerTopicAliasMax");
									}

                                    // A broker-assigned identifier is adopted only when the client
                                    // sent none. It is then reused on reconnect.
                                    if (clientId.Length == 0 && connAckPropIds.q("AssignedClientIdentifier") >= 0)
                                    {
                                        clientId = connAckPropVals.W(connAckPropIds.q("AssignedClientIdentifier"));
                                    }
								}
								brokerState = BROKER_CONNECTED;
							}
							else
							{
								throw new ArchiveException(Fail_Connected_Broker,
									"Already connected, but received a CONNACK packet.");
							}
							break;
						case PUBACK:
							// PUBACK, PUBREC and PUBCOMP are matched to outgoingPackets by packet
							// id. An unknown id is reported through OnError and skipped without
							// throwing.
							int pubackPos = FindPacketIndex(outgoingPackets, incoming.G());
							if (pubackPos < 0)
							{
								OnError(Fail_Connected_Broker, "No unacknowledged packet found in OutgoingMessages queue with Id '" + incoming.G() + "'.");
								return;
							}
							PublishPacket outgoingMsg = (PublishPacket)outgoingPackets[pubackPos];
							// A PUBACK for a QoS 2 publication is a protocol error and is thrown.
							if (((MqttPacket)outgoingMsg).t() != 1 /*Only QOS=1 messages can get PUBACK*/)
							{
								throw new ArchiveException(Fail_Connected_Broker, "Sent a PUBLISH packet with QoS=2, but received a PUBACK packet.");
							}
							// Reason code
							int reasonCode = MQTT_REASON_CODE_SUCCESS;
							// A reason code is present only in MQTT 5 and only when the variable
							// header is longer than the 2-byte packet id.
							if (IsMqtt5() && incoming.q() > VARIABLE_HEADER_SECTION_LEN_3_1_1)
							{
								incoming.F();
								reasonCode = incoming.H() & 0xFF;
								if (reasonCode == MQTT_REASON_CODE_NO_MATCHING_SUBSCRIBERS)
								{
									OnError(reasonCode, GetPublishReasonMessage(reasonCode));
								}
								// Failure codes (0x80 and above) throw only when a blocking
								// timeout is set. Otherwise the code is passed to the
								// acknowledgement callback.
								if (reasonCode >= MQTT_REASON_CODE_UNSPECIFIED && xl() > 0)
								{
									throw new ArchiveException(Fail_Connected_Broker, GetPublishReasonMessage(reasonCode));
								}
							}
							// Fire the puback complete event.
							DispatchPacketAck(((MqttPacket)outgoingMsg).G(), ACK_OUTGOING, pubackPos, reasonCode);
							// Remove the entry from the queue.
							outgoingPackets.RemoveAt(pubackPos);
							DispatchMessage(((MqttPacket)outgoingMsg).G(), outgoingMsg.L(), ((MqttPacket)outgoingMsg).t(),
                                outgoingMsg.G(), outgoingMsg.t(), outgoingMsg.J());
							break;
						case PUBREC:
							int pubrecPos = FindPacketIndex(outgoingPackets, incoming.G());
							if (pubrecPos < 0)
							{
								OnError(Fail_Connected_Broker, "No unacknowledged packet found in OutgoingMessages queue with Id '" + incoming.G() + "'.");
								return;
							}
							PublishPacket pubrecMsg = (PublishPacket)outgoingPackets[pubrecPos];
							if (((MqttPacket)pubrecMsg).t() != 2 /*Only QOS=2 messages can get PUBREC*/)
							{
								throw new ArchiveException(Fail_Connected_Broker, "Sent a PUBLISH packet with QoS=1, but received a PUBREC packet.");
							}

							// Reason code
							if (IsMqtt5() && incoming.q() > VARIABLE_HEADER_SECTION_LEN_3_1_1)
							{
								incoming.F();
								int reasonCode2 = incoming.H() & 0xFF;
								if (reasonCode2 == MQTT_REASON_CODE_NO_MATCHING_SUBSCRIBERS)
								{
									OnError(reasonCode2, GetPublishReasonMessage(reasonCode2));
								}
								// A failed PUBREC ends the QoS 2 exchange for this message. No
								// PUBREL is sent, but the entry stays in outgoingPackets.
								if (reasonCode2 >= MQTT_REASON_CODE_UNSPECIFIED)
								{
									if (xl() > 0)
									{
										throw new ArchiveException(Fail_Connected_Broker, GetPublishReasonMessage(reasonCode2));
									}
									DispatchPacketAck(((MqttPacket)pubrecMsg).G(), ACK_OUTGOING, pubrecPos, reasonCode2);
									return;
								}
							}
							// The state is set to OUTGOING_SEND_PUBREL around the send and then to
							// OUTGOING_WAIT_PUBCOMP. Republish resends a PUBREL only in that final
							// state.
							pubrecMsg.L(OUTGOING_SEND_PUBREL);
							SendPacket(CreateAckPacket(PUBREL, ((MqttPacket)pubrecMsg).G()));
							pubrecMsg.L(OUTGOING_WAIT_PUBCOMP);
							break;
						case PUBCOMP:
							int pubcompPos = FindPacketIndex(outgoingPackets, incoming.G());
							if (pubcompPos < 0)
							{
								OnError(Fail_Connected_Broker, "No unacknowledged packet found in OutgoingMessages queue with Id '" + incoming.G() + "'.");
								return;
							}
							PublishPacket pubcompMsg = (PublishPacket)outgoingPackets[pubcompPos];
							if (((MqttPacket)pubcompMsg).t() != 2 /*Only QOS=2 messages can get PUBCOMPD*/)
							{
								throw new ArchiveException(Fail_Connected_Broker, "Sent a PUBLISH packet with QoS=1, but received a PUBCOMP packet.");
							}

							// Reason code
							int reasonCode3 = MQTT_REASON_CODE_SUCCESS;
							if (IsMqtt5() && incoming.q() > VARIABLE_HEADER_SECTION_LEN_3_1_1)
							{
								incoming.F();
								reasonCode3 = incoming.H() & 0xFF;
								if (reasonCode3 >= MQTT_REASON_CODE_UNSPECIFIED && xl() > 0)
								{
									throw new ArchiveException(Fail_Connected_Broker, GetPublishReasonMessage(reasonCode3));
								}
							}
							// Fire the pubcomp complete event.
							DispatchPacketAck(((MqttPacket)pubcompMsg).G(), ACK_OUTGOING, pubcompPos, reasonCode3);
							// Remove the entry from the queue.
							outgoingPackets.RemoveAt(pubcompPos);
							DispatchMessage(((MqttPacket)pubcompMsg).G(), pubcompMsg.L(), ((MqttPacket)pubcompMsg).t(),
                                pubcompMsg.G(), pubcompMsg.t(), pubcompMsg.J());
							break;
						case SUBACK:
							int subackPos = FindPacketIndex(outgoingCustomPackets, incoming.G());
							if (subackPos < 0)
							{
								// An unmatched SUBACK or UNSUBACK throws, unlike an unmatched
								// publish acknowledgement. The exception is caught and reported at
								// the end of HandlePacket.
								throw new ArchiveException(Fail_Connected_Broker, "No unacknowledged packet found in SubUnsubPackets queue with Id '" + incoming.G() + "'.");
							}
							SubscriptionPacket subscribePkt = (SubscriptionPacket)outgoingCustomPackets[subackPos];
							subscribePkt.q(incoming);
							String[] subTopics = subscribePkt.v();
							int[] subQoSs = subscribePkt.J();
							byte[] reasonCodeArray = subscribePkt.t();
							// Reason codes are reported one per topic, in the order the topics
							// were sent.
							for (int i = 0; i < reasonCodeArray.Length; i++)
							{
								// Under 3.1.1 a failure code is still passed to the callback,
								// because the error check applies only to MQTT 5.
								if (IsMqtt5() && (reasonCodeArray[i] & 0xFF) >= MQTT_REASON_CODE_UNSPECIFIED)
								{
									if (xl() > 0)
									{
										throw new ArchiveException(Fail_Connected_Broker, "Error occurs for topic " + subTopics[i] + ": " + GetSubscribeReasonMessage(reasonCodeArray[i]));
									}
								}
                                NotifySubscribed(subTopics[i], subQoSs[i], reasonCodeArray[i]);
							}
							// Remove the entry from the queue.
							outgoingCustomPackets.RemoveAt(subackPos);
							break;
						case UNSUBACK:
							int unsubackPos = FindPacketIndex(outgoingCustomPackets, incoming.G());
							if (unsubackPos < 0)
							{
								throw new ArchiveException(Fail_Connected_Broker, "No unacknowledged packet found in SubUnsubPackets queue with Id '" + incoming.G() + "'.");
							}
							if (IsMqtt5())
							{
								SubscriptionPacket unsubscribePkt = (SubscriptionPacket)outgoingCustomPackets[unsubackPos];
								unsubscribePkt.u(incoming);
								String[] unsubTopics = unsubscribePkt.v();
								byte[] reasonCodeArray2 = unsubscribePkt.t();
								for (int i = 0; i < reasonCodeArray2.Length; i++)
								{
                                    if ((reasonCodeArray2[i] & 0xFF) >= MQTT_REASON_CODE_UNSPECIFIED && xl() > 0)
                                    {
                                        throw new ArchiveException(Fail_Connected_Broker, "Error occurs for topic " + unsubTopics[i] + ": " + GetSubscribeReasonMessage(reasonCodeArray2[i]));
                                    }
                                    else
                                    {
                                        NotifyUnsubscribed(unsubTopics[i], reasonCodeArray2[i]);
                                    }
								}
							} 
							else
							{
								// A 3.1.1 UNSUBACK carries no reason codes, so a single success
								// (0) is reported for the packet's topic.
								SubscriptionPacket unsubscribePkt = (SubscriptionPacket)outgoingCustomPackets[unsubackPos];
								NotifyUnsubscribed(unsubscribePkt.L(), 0);
							}
							// Remove the entry from the queue.
							outgoingCustomPackets.RemoveAt(unsubackPos);
							break;
						case PUBLISH:
							PublishPacket incomingMsg = (PublishPacket)incoming;
							// Read the MQTT 5 properties of the publication.
							if (IsMqtt5())
							{
								// Properties are read only under MQTT 5, before the fields that
								// depend on them are used.
								incomingMsg.v(true);
								int length = incomingMsg.vL();
								StringList propIds = new StringList();
								StringList propVals = new StringList();
								ReadProperties(incomingMsg.B(length), propIds, propVals);
								
								incomingMsg.v(propIds, propVals);
							}
							// The user properties of the latest incoming PUBLISH are kept for the
							// IncomingUserProp settings. Each PUBLISH replaces the previous set.
							incomingUserPropIdsVals = incomingMsg;
							// A retained PUBLISH drops any held incoming message with the same
							// packet id, so a later PUBREL cannot match the stale entry.
							if (incomingMsg.J()) { //Retain==true
								// remove the incoming message of the incomingMessages buffer that has been rewritten with the new message id
								int pos = this.FindPacketIndex(incomingMessages, ((MqttPacket)incomingMsg).G());
								if (pos >= 0) {
									incomingMessages.RemoveAt(pos);
								}
							}

							type = ((MqttPacket)incomingMsg).t();
							switch (type)
							{
								case 0:
									DispatchPublish(PKT_ID_INVALID /* ID which could never be used as packet Id */, incomingMsg.L(), ((MqttPacket)incomingMsg).t(),
                                        incomingMsg.G(), incomingMsg.t(), incomingMsg.J());
									break;
								// The QoS 1 entry exists in incomingMessages only while the PUBACK
								// is sent and the acknowledgement callback runs. That gives the
								// callback a valid index, Count - 1.
								case 1:
									incomingMsg.L(INCOMING_SEND_PUBACK);
									incomingMessages.Add(incomingMsg);
									SendPacket(CreateAckPacket(PUBACK, ((MqttPacket)incomingMsg).G()));
									DispatchPacketAck(((MqttPacket)incomingMsg).G(), ACK_INCOMING, incomingMessages.Count - 1, 0);
									incomingMessages.RemoveAt(incomingMessages.Count - 1);
									DispatchPublish(((MqttPacket)incomingMsg).G(), incomingMsg.L(), ((MqttPacket)incomingMsg).t(),
                                        incomingMsg.G(), incomingMsg.t(), incomingMsg.J());
									break;
								// A QoS 2 message stays in incomingMessages until PUBREL. The
								// publish callback fires only then, which gives exactly-once
								// delivery to the callback.
								case 2:
									incomingMsg.L(INCOMING_SEND_PUBREC);
									incomingMessages.Add(incomingMsg);
									SendPacket(CreateAckPacket(PUBREC, ((MqttPacket)incomingMsg).G()));
									incomingMsg.L(INCOMING_WAIT_PUBREL);
									break;
							}
							break;
						case PUBREL:
							int pubrelIndex = FindPacketIndex(incomingMessages, incoming.G());
							if (pubrelIndex < 0)
							{
								OnError(Fail_Connected_Broker, "No unacknowledged packet found in IncomingMessages queue with Id '" + incoming.G() + "'.");
								return;
							}
							PublishPacket pubrelIncomingMsg = (PublishPacket)incomingMessages[pubrelIndex];
							// A PUBREL is honoured only for a held QoS 2 message.
							if (((MqttPacket)pubrelIncomingMsg).t() != 2 /*Only QOS=2 messages can get PUBREL*/)
							{
								throw new ArchiveException(Fail_Connected_Broker, "Sent a PUBLISH packet with QoS=1, but received a PUBCOMP packet.");
							}

							// Reason code
							if (IsMqtt5() && incoming.q() > VARIABLE_HEADER_SECTION_LEN_3_1_1)
							{
								incoming.F();
								int reasonCode4 = incoming.H() & 0xFF;
								if (reasonCode4 >= MQTT_REASON_CODE_UNSPECIFIED)
								{
									if (xl() > 0)
									{
										throw new ArchiveException(Fail_Connected_Broker, GetPublishReasonMessage(reasonCode4));
									}
									DispatchPacketAck(((MqttPacket)pubrelIncomingMsg).G(), ACK_OUTGOING, pubrelIndex, reasonCode4);
									return;
								}
							}
							// The order of steps matters. PUBCOMP is sent, the acknowledgement
							// fires with the still-valid index, the entry is removed, and only
							// then is the message delivered.
							pubrelIncomingMsg.L(INCOMING_SEND_PUBCOMP);
							SendPacket(CreateAckPacket(PUBCOMP, ((MqttPacket)pubrelIncomingMsg).G()));
							DispatchPacketAck(incoming.G(), ACK_INCOMING, pubrelIndex, 0);
							incomingMessages.RemoveAt(pubrelIndex);
							DispatchPublish(((MqttPacket)pubrelIncomingMsg).G(), pubrelIncomingMsg.L(), ((MqttPacket)pubrelIncomingMsg).t(),
                                pubrelIncomingMsg.G(), pubrelIncomingMsg.t(), pubrelIncomingMsg.J());
							break;
						case PINGRESP:
							// Unset the flag marking that a ping response has not been returned.
							pingSentAt = 0;
							break;
						case DISCONNECT:
							if (IsMqtt5())
							{
								// An MQTT 5 DISCONNECT always ends in an exception carrying the
								// reason and any reason string. A 3.1.1 DISCONNECT is ignored
								// here.
								disconnectReasonCode = incoming.H();
								int length = incoming.vL();
								ReadProperties(incoming.B(length), discPropIds, discPropVals);

								String str = "reason code: " + disconnectReasonCode + ", description: " + GetDisconnectReasonMessage(disconnectReasonCode);
								if (discPropIds.q("ReasonString") >= 0)
								{
									str = str + ", reason string: " + discPropVals.W(discPropIds.q("ReasonString"));
								}
								throw new ArchiveException(Fail_Connected_Broker, str);
							}
							break;
					}

					// This runs only when the packet was handled without an exception.
					ReaderFactory.v(this.SyncRoot);
				}
				catch (ArchiveException e)
				{
					// Errors inside packet handling are handed to the transport's error path
					// instead of propagating to the byte receiver.
					ReportError(e);
				}
			}
		}
		/// <summary>
		/// Resends the leftover bytes of a packet that could not be sent completely because the TCP send would block.
		/// </summary>
		private void FlushOutgoingBuffer()
		{
			if (outgoingBuffer.u() == 0)
				return;
			if (xl() == 0 && !IsSocketWritable())
				throw new ArchiveException(Error_Operation_Would_Block, "Operation would block.");
			// The buffer is emptied before sending. After a failure it holds only the part
			// re-added below, and is never the old content plus a duplicate.
			byte[] retainBytes = outgoingBuffer.B();
			outgoingBuffer.i();
			try
			{
				SendBytes(retainBytes);
				LogInfo("Successfully sent all " + retainBytes.Length + " leftover bytes.");
			}
			catch (ArchiveException ex)
			{
				if (ex.H() == Error_Operation_Would_Block && GetBytesSent() > 0)
				{
					outgoingBuffer.J(retainBytes, GetBytesSent(), retainBytes.Length);
					LogInfo("Successfully sent " + GetBytesSent() + " leftover bytes; " + outgoingBuffer.u() + " bytes still remain.");
					outgoingState = SEND_BLOCKED;
				}
				// The exception is rethrown even after the remainder was buffered. Callers see the
				// failure, and ProcessLoop treats it as a disconnect.
				throw ex;
			}
		}
		/// <summary>
		/// Resend the outgoing messages (called when reconnection happens)
		/// </summary>
		private void ResendOutgoingMessages()
		{
			LogInfo("Connected. Resending outgoing messages...");
			for (int i = 0; i < outgoingPackets.Count; i++)
			{
				Republish((PublishPacket)outgoingPackets[i], "");
			}
			// Send as much of the buffer contents as possible.
			while(outgoingPackets.Count > 0)
			{
				this.DoEvents();
			}
			LogInfo("Successfully resent outgoing messages.");
		}
		/// <summary>
		/// Republish the message by its retransmission method (QoS = 0x1 or 0x2)
		/// </summary>
		/// <param name="owner">the packet needed to retransmission</param>
		/// <param name="context">prefix of the log message</param>
		private void Republish(PublishPacket owner, String context)
		{
			// Republish sends the whole PUBLISH again with its duplicate flag set, but only while
			// no PUBREC has arrived. Afterwards only the PUBREL is repeated.
			if (owner.v() == OUTGOING_WAIT_PUBACK || owner.v() == OUTGOING_WAIT_PUBREC)
			{ // QOS=0x1 or 0x2
                LogInfo(context + "Resending message with Id " + ((MqttPacket)owner).G() + ".");
				owner.K(true);
				SendPacket(owner);
				// Republish restores the waiting state for the message's QoS, so a resent message
				// still matches the later PUBACK or PUBREC handling.
				owner.L(((MqttPacket)owner).t() == 1 ? OUTGOING_WAIT_PUBACK : OUTGOING_WAIT_PUBREC);
			}
			else if (owner.v() == OUTGOING_WAIT_PUBCOMP)
			{
				LogInfo(context + "Resending PUBREL for message with Id " + ((MqttPacket)owner).G() + ".");
				SendPacket(CreateAckPacket(PUBREL, ((MqttPacket)owner).G()));
				owner.L(OUTGOING_WAIT_PUBCOMP);
			}
		}
		/// <summary>
		/// Attempt to reconnect with the MQTT server until it succeeds.
		/// </summary>
		private void Reconnect()
		{
			// Prevent another reconnect attempt until this one has completed.
			autoReconnectEnabled = false;
			
			// Release the socket.
			ReleaseSocket(false, false);
			// Reconnect keeps trying until a connect succeeds. There is no retry limit.
			while (!IsConnected())
			{
				try
				{
					// Each attempt starts from a disconnected state, with no pending ping and no
					// half-sent bytes.
					brokerState = BROKER_DISCONNECTED;
					pingSentAt = 0;
					outgoingBuffer.i();
					LogWarning("Starting reconnection...", "Reconnect");
					PerformAction(ACTION_CONNECT, CreateConnectPacket());
					LogWarning("Successfully reconnected.", "Reconnect");
				}
				catch (Exception e)
				{
					OnError(0, "Error while reconnecting: " + ArchiveException.H(e));
					LogWarning("Failed to reconnect: " + ArchiveException.H(e), "Reconnect");
					// Between attempts the client waits RECONNECT_WAIT (5000 ms). During the wait
					// it keeps processing transport events in 50 ms slices and ignores their
					// errors.
					long wakeMs = ArrayUtil.W() + RECONNECT_WAIT;
					while (ArrayUtil.W() < wakeMs)
					{
						try
						{
							ProcessTransport(RECONNECT_WAIT_CHUNK);
						}
						catch (Exception)
						{
							// Spin.
						}
					}
				}
			}
		}
		/// <summary>
		/// Creates a PUBACK/PUBREC/PUBREL/PUBCOMP packet.
		/// </summary>
		/// <param name="type">The control packet type.</param>
		/// <param name="messageId">The message id.</param>
		private MqttPacket CreateAckPacket(int type, int messageId)
		{
			MqttPacket pkt = new MqttPacket(type);
			// PUBREL must carry flag bits 0010, and BIT1 (0x01) is applied here to set them.
			if (type == PUBREL)
				pkt.W(BIT1);
			pkt.J(messageId);
			if (IsMqtt5())
				pkt.O(MQTT_REASON_CODE_SUCCESS); // Just use normal acknowledgement
			return pkt;
		}

		/// <summary>
		/// Creates a CONNECT packet.
		/// </summary>
		/// <returns>A CONNECT packet with flags and payload set as expected.</returns>
		private MqttPacket CreateConnectPacket()
		{
			MqttPacket pkt = new MqttPacket(CONNECT);
			pkt.m("MQTT");
			pkt.O(protoVersion);
			int tempFlags = flags;
			// Without a will topic, the will QoS and retain bits are cleared from this packet's
			// copy. The stored flags are left unchanged.
			if (willTopic.Length == 0)
			{
				// Without a will topic the will flags are cleared.
				tempFlags &= ~FLAGS_WILL_RETAIN;
				tempFlags &= ~FLAGS_WILL_QOS;
			}
			pkt.O(tempFlags);
			pkt.J(keepAliveInterval);
			if (IsMqtt5())
			{
				PacketBuffer props = new PacketBuffer();
				WriteProperties(props, connPropIds, connPropVals);
				pkt.C(props.i());
			}
			else if (clientId.Length == 0)
			{
				if (!IsCleanSession())
				{
					throw new ArchiveException(INVALID_VALUE,
						"Must specify a ClientId when not using a clean session.");
				}
				// The generated id is stored, so later reconnects reuse it.
				clientId = GenerateClientId();
			}
			pkt.m(clientId);

			if (willTopic.Length > 0)
			{
				if (IsMqtt5())
				{
					PacketBuffer willProps = new PacketBuffer();
					WriteProperties(willProps, willPropIds, willPropVals);
					pkt.C(willProps.i());
				}
				pkt.m(willTopic);
				pkt.m(willMsg);
			}

			// The user name and password are appended only when non-empty. Their order after the
			// will fields is fixed by the CONNECT payload layout.
			if (userName.Length > 0)
			{
				pkt.m(userName);
			}

			if (password.Length > 0)
			{
				pkt.m(password);
			}

			return pkt;
		}
		/// <summary>
		/// Creates a DISCONNECT packet.
		/// </summary>
		private MqttPacket CreateDisconnectPacket()
		{
			MqttPacket pkt = new MqttPacket(DISCONNECT);
			if (IsMqtt5())
			{
				pkt.O(disconnectReasonCode);
				PacketBuffer discProps = new PacketBuffer();
				WriteProperties(discProps, discPropIds, discPropVals);
				pkt.C(discProps.i());
			}
			return pkt;
		}
		/// <summary>
		/// Encodes a length into 7-bit continuation chunks with a bit stream.
		/// </summary>
		/// <param name="value">The length.</param>
		/// <returns>A byte array of encoded continuation chunks.</returns>
		public static byte[] EncodeRemainingLength(int value)
		{
			int bytesUsed = 0;
			byte[] remainingLengthBytes = new byte[MAX_LEN_BYTES];
			do
			{
				// Each byte carries seven bits of the length, and the high bit marks that more
				// bytes follow. For example, 321 gives 321 % 128 = 65 and 321 / 128 = 2, so it
				// encodes as 0xC1, 0x02. A value of 127 gives the single byte 0x7F.
				byte b = (byte)(value % VARIABLE_LENGTH_CONTINUE);
				value /= VARIABLE_LENGTH_CONTINUE;
				if(value > 0)
					b |= MASK_VARIABLE_LENGTH;
				remainingLengthBytes[bytesUsed++] = b;
			} while (value > 0 && bytesUsed < MAX_LEN_BYTES);
			return StringUtil2.q(remainingLengthBytes, 0, bytesUsed);
		}

		private static void WriteBinary(PacketBuffer stream, byte[] val) {
			stream.SB(val.Length);
			stream.H(val);
		}

		private static byte[] ReadBinary(PacketBuffer stream) {
			int len = stream.uT();
			return stream.pi(len);
		}

		/// <summary>
        /// Convert the properites of the MQTT message into byte stream.
        /// It's going to be ready to send.
        /// </summary>
        /// <param name="props">store all converted byte stream of message properties</param>
        /// <param name="id">the MQTTProperty Identifer of the message property</param>
        /// <param name="val">the MQTTProperty value of the message property</param>
        public static void WriteProperties(PacketBuffer props, StringList id, StringList val)
		{
			// Any earlier content of props is discarded before the property block is written.
			props.xE();
			PacketBuffer stream = new PacketBuffer();
			// According to specified encoded type, build the MQTT PROPERTY content.
			for (int i = 0; i < id.K(); i++)
			{
                String ids = id.W(i);
                String vals = val.W(i);
                if (StringUtil2.Kh(ids, "PayloadFormatIndicator"))
                {
                    // -1 marks an integer property that is not set, so it is omitted from the
                    // packet.
                    if(val.y(i) != -1)
                    {
                        stream.Si(1);
                        stream.Sq((byte)(val.y(i) & 0xFF)); //The one-byte value of a Payload Format Indicator.
                    }
                }
			    else if (StringUtil2.Kh(ids, "MessageExpInterval"))
			    {
                    if(val.y(i) != -1)
                    {
                        stream.Si(2);
                        stream.SJ(val.y(i));
                    }
                }
                else if (StringUtil2.Kh(ids, "ContentType"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(3);
                        WriteBinary(stream, StringUtil2.RZ(vals));
                    }
                }
                else if (StringUtil2.Kh(ids, "ResponseTopic"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(8);
                        WriteBinary(stream, StringUtil2.RZ(vals));
                    }
                }
                else if (StringUtil2.Kh(ids, "CorrelationData"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(9);
                        WriteBinary(stream, StringUtil2.RJ(vals));
                    }
                }
                else if (StringUtil2.Kh(ids, "SubscriptionIdentifier"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(11);
                        // The subscription identifier uses the same variable-length encoding as
                        // the remaining length. For example, 200 becomes 0xC8, 0x01.
                        stream.H(EncodeRemainingLength(val.y(i)));
                    }
                }
                else if (StringUtil2.Kh(ids, "SessionExpInterval"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(17);
                        stream.SJ(val.y(i));
                    }
                }
                else if (StringUtil2.Kh(ids, "AssignedClientIdentifier"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(18);
                        WriteBinary(stream, StringUtil2.RZ(vals));
                    }
                }
                else if (StringUtil2.Kh(ids, "ServerKeepAlive"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(19);
                        stream.Su((short)(val.y(i) & 0xFFFF));
                    }
                }
                else if (StringUtil2.Kh(ids, "AuthenticationMethod"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(21);
                        WriteBinary(stream, StringUtil2.RZ(vals));
                    }
                }
                else if (StringUtil2.Kh(ids, "AuthenticationData"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(22);
                        WriteBinary(stream, StringUtil2.RJ(vals));
                    }
                }
			    else if (StringUtil2.Kh(ids, "RequestProblemInformation"))
			    {
                    stream.Si(23);
                    // Boolean properties are always written. Only the text TRUE, compared by the
                    // helper used for names, gives 0x01.
                    stream.Si(StringUtil2.Kh(val.W(i), "TRUE") ? 0x01 : 0x00);
			    }
			    else if (StringUtil2.Kh(ids, "WillDelayInterval"))
			    {
                    if(val.y(i) != -1)
                    {
                        stream.Si(24);
                        stream.SJ(val.y(i));
                    }
			    }
			    else if (StringUtil2.Kh(ids, "RequestResponseInformation"))
			    {
                    stream.Si(25);
                    stream.Si(StringUtil2.Kh(val.W(i), "TRUE") ? 0x01 : 0x00);
			    }
			    else if (StringUtil2.Kh(ids, "ResponseInformation"))
			    {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(26);
                        WriteBinary(stream, StringUtil2.RZ(vals));
                    }
                }
				else if (StringUtil2.Kh(ids, "ServerReference"))
				{
					if (!StringUtil2.fL(vals))
					{
						stream.Si(28);
						WriteBinary(stream, StringUtil2.RZ(vals));
					}
				}
				else if (StringUtil2.Kh(ids, "ReasonString"))
				{
					if (!StringUtil2.fL(vals))
					{
						stream.Si(31);
						WriteBinary(stream, StringUtil2.RZ(vals));
					}
				}
                else if (StringUtil2.Kh(ids, "ReceiveMaximum"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(33);
                        stream.Su((short)(val.y(i) & 0xFFFF));
                    }
                }
                else if (StringUtil2.Kh(ids, "ClientTopicAliasMax"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(34);
                        stream.Su((short)(val.y(i) & 0xFFFF));
                    }
                }
                else if (StringUtil2.Kh(ids, "TopicAlias"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(35);
                        stream.Su((short)(val.y(i) & 0xFFFF));
                    }
                }
                else if (StringUtil2.Kh(ids, "MaximumQoS"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(36);
                        stream.Sq((byte)(val.y(i) & 0xFF));
                    }
                }
                else if (StringUtil2.Kh(ids, "RetainAvailable"))
                {
                    stream.Si(37);
                    stream.Si(StringUtil2.Kh(val.W(i), "TRUE") ? 0x01 : 0x00);
                }
                else if (StringUtil2.Kh(ids, "UserProperty"))
                {
                    if(!StringUtil2.fL(vals))
                    {
                        stream.Si(38);
                        // A user property must be exactly one name and one value separated by ':'.
                        // For example, "k:v" is valid, while a value with no colon or with two
                        // colons is rejected.
                        String[] pair = StringUtil2.KE(vals, ":");
                        if (pair.Length != 2)
                            throw new ArchiveException(INVALID_VALUE, "Invalid User Property value(" + vals + ").");
                        WriteBinary(stream, StringUtil2.RZ(pair[0]));
                        WriteBinary(stream, StringUtil2.RZ(pair[1]));
                    }
                }
                else if (StringUtil2.Kh(ids, "MaximumPacketSize"))
                {
                    if(val.y(i) != -1)
                    {
                        stream.Si(39);
                        stream.SJ(val.y(i));
                    }
                }
                else if (StringUtil2.Kh(ids, "WildcardSubscriptionAvailable"))
                {
                    stream.Si(40);
                    stream.Si(StringUtil2.Kh(val.W(i), "TRUE") ? 0x01 : 0x00);
                }
                else if (StringUtil2.Kh(ids, "SubscriptionIdentifierAvailable"))
                {
                    stream.Si(41);
                    stream.Si(StringUtil2.Kh(val.W(i), "TRUE") ? 0x01 : 0x00);
                }
                else if (StringUtil2.Kh(ids, "SharedSubscriptionAvailable"))
                {
                    stream.Si(42);
                    stream.Si(StringUtil2.Kh(val.W(i), "TRUE") ? 0x01 : 0x00);
                }
                else
                    throw new ArchiveException(INVALID_VALUE, "Unsupported property name(" + ids + ").");
			}
            // encode MQTT property content length according to MQTT 5.0 protocol.
			props.H(EncodeRemainingLength(stream.O()));
            // encode MQTT property payload according to MQTT 5.0 protocol.
			props.H(stream.i());
        }

		/// <summary>
        /// Decode the raw byte stream to the MQTT properties array.
        /// </summary>
        /// <param name="rawProps">the byte stream of properties of MQTT message</param>
        /// <param name="id">the MQTTProperty Identifer of the message property</param>
        /// <param name="val">the MQTTProperty value of the message property</param>
        public static void ReadProperties(byte[] rawProps, StringList id, StringList val)
		{
			PacketBuffer props = new PacketBuffer(rawProps);
            // Properties are read until the buffer is exhausted. An identifier not listed consumes
            // only its own byte.
            while (props.H() > 0)
			{
                byte propId = props.uf();
				switch (propId)
				{
					case MQTT_PROPERTY_PAYLOAD_FORMAT_INDICATOR:
                        id.X("PayloadFormatIndicator");
                        val.O(props.uf());
						break;
					case MQTT_PROPERTY_MESSAGE_EXP_INTERVAL:
                        id.X("MessageExpInterval");
                        val.O(props.uS());
						break;
					case MQTT_PROPERTY_CONTENT_TYPE:
                        id.X("ContentType");
                        val.X(StringUtil2.RY(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_RESPONSE_TOPIC:
                        id.X("ResponseTopic");
                        val.X(StringUtil2.RY(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_CORRELATION_DATA:
                        id.X("CorrelationData");
                        val.X(StringUtil2.RL(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_SUBSCRIPTION_IDENTIFIER:
                        id.X("SubscriptionIdentifier");
						val.O(MqttPacket.H(props, null));
						break;
					case MQTT_PROPERTY_SESSION_EXP_INTERVAL:
                        id.X("SessionExpInterval");
                        val.O(props.uS());
						break;
					case MQTT_PROPERTY_ASSIGNED_CLIENT_IDENTIFIER:
                        id.X("AssignedClientIdentifier");
                        val.X(StringUtil2.RY(ReadBinary(props)));
						break;
					case MQTT_PROPERTY_SERVER_KEEP_ALIVE:
                        id.X("ServerKeepAlive");
                        val.O(props.uT());
						break;
					case MQTT_PROPERTY_AUTHENTICATION_METHOD:
                        id.X("AuthenticationMethod");
                        val.X(StringUtil2.RY(ReadBinary(props)));
						break;
					case MQTT_PROPERTY_AUTHENTICATION_DATA:
                        id.X("AuthenticationData");
                        val.X(StringUtil2.RL(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_REQUEST_PROBLEM_INFORMATION:
                        id.X("RequestProblemInformation");
                        val.X(props.uf() == 0x01 ? "True" : "False");
                        break;
					case MQTT_PROPERTY_WILL_DELAY_INTERVAL:
						id.X("WillDelayInterval");
						val.O(props.uS());
						break;
					case MQTT_PROPERTY_REQUEST_RESPONSE_INFORMATION:
                        id.X("RequestResponseInformation");
                        val.X(props.uf() == 0x01 ? "True" : "False");
                        break;
					case MQTT_PROPERTY_RESPONSE_INFORMATION:
                        id.X("ResponseInformation");
                        val.X(StringUtil2.RY(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_SERVER_REFERENCE:
                        id.X("ServerReference");
                        val.X(StringUtil2.RY(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_REASON_STR:
                        id.X("ReasonString");
                        val.X(StringUtil2.RY(ReadBinary(props)));
                        break;
					case MQTT_PROPERTY_RECEIVE_MAXIMUM:
                        id.X("ReceiveMaximum");
                        val.O(props.uT());
						break;
					case MQTT_PROPERTY_TOPIC_ALIAS_MAXIMUM:
                        id.X("TopicAliasMaximum");
                        val.O(props.uT());
						break;
					case MQTT_PROPERTY_TOPIC_ALIAS:
                        id.X("TopicAlias");
                        val.O(props.uT());
						break;
					case MQTT_PROPERTY_MAXIMUM_QOS:
                        id.X("MaximumQoS");
                        val.O(props.uf());
                        break;
					case MQTT_PROPERTY_RETAIN_AVAILABLE:
                        id.X("RetainAvailable");
                        val.X(props.uf() == 0x01 ? "True" : "False");
                        break;
					case MQTT_PROPERTY_USER_PROPERTY:
                        id.X("UserProperty");
						String keyName = StringUtil2.RY(ReadBinary(props));
                        String keyVal = StringUtil2.RY(ReadBinary(props));
                        // A user property is rejoined as "name:value", the same form that
                        // WriteProperties splits.
                        val.X(keyName + ":" +keyVal);
						break;
					case MQTT_PROPERTY_MAXIMUM_PKT_SIZE:
                        id.X("MaximumPacketSize");
                        val.O(props.uS());
            				break;
					case MQTT_PROPERTY_WILDCARD_SUBSCRIPTION_AVAILABLE:
                        id.X("WildcardSubscriptionAvailable");
                        val.X(props.uf() == 0x01 ? "True" : "False");
                        break;
					case MQTT_PROPERTY_SUBSCRIPTION_IDENTIFIER_AVAILABLE:
                        id.X("SubscriptionIdentifierAvailable");
                        val.X(props.uf() == 0x01 ? "True" : "False");
                        break;
					case MQTT_PROPERTY_SHARED_SUBSCRIPTION_AVAILABLE:
                        id.X("SharedSubscriptionAvailable");
                        val.X(props.uf() == 0x01 ? "True" : "False");
                        break;
                }
			}
		}

		/// <summary>
		/// Read MQTT property from the prop id array and prop value array in turn
		/// </summary>
        /// <param name="propIds">The MQTT PROPERTY ID</param>
        /// <param name="propVals">The MQTT PROPERTY VALUE</param>
		/// <returns>string to describe the MQTT property prop(name:value list).</returns>
		private static String readMqttStringProps(StringList propIds, StringList propVals)
		{
			JsonWriter2 obj;
			String str;
            obj = new JsonWriter2(null, new object());
			obj.SC();
			for (int i = 0; i < propIds.K(); i++) {
				obj.P(propIds.W(i), propVals.W(i), 2);
			}
			obj.Se();
			str = obj.L();
			return str;
		}

		/// <summary>
		/// Convert user-property from the MQTT Connector export to MQTTProperty(e.g. {"QoS":"0","TopicName":"abc","Value":"123"}=>[(QoS,0)(TopicName,abc)(Value,123)])
		/// </summary>
		/// <param name="propsHash">input: the user property from MQTT Connector export</param>
        /// <param name="propIds">filled back MQTTProperty member ID for each MQTT PROPERTY</param>
        /// <param name="propVals">filled back MQTTProperty member value for each MQTT PROPERTY</param>
        private static void convertUserPropertiesToMqttProp(String propsHash, StringList propIds, StringList propVals)
		{
            // Both lists are cleared first. An empty input leaves no properties.
            propIds.P();
            propVals.P();
			if (StringUtil2.fL(propsHash))
				return;
			JsonWriter2 p1 = new JsonWriter2(null, new object());
            p1.uv(1);
			p1.O(true);
			p1.u(propsHash);
			p1.SL();
			p1.uT("/json");
			ObjectList memberArrays = p1.C();
			for (int i = 0; i < memberArrays.Count; i++)
			{
				JsonEntry member = (JsonEntry)memberArrays[i];
                propIds.X(member.v());
                propVals.X(member.uv());
			}
		}

        /// <summary>
        /// Generates a client identifier from the current time and the instance hash.
        /// </summary>
        /// <returns>A string to use as an automatic client ID.</returns>
        private String GenerateClientId()
		{
			// The clock value and the hash code are concatenated as decimal text.
			return "" + ArrayUtil.W() + GetHashCode();
		}
		/// <summary>
		/// Searches for the message with the given id within the provided list.
		/// </summary>
		/// <param name="messages">The list to search within.</param>
		/// <param name="msgId">The id of the message.</param>
		/// <returns>The index of the message if found, -1 otherwise.</returns>
		private int FindPacketIndex(ObjectList messages, int msgId)
		{
			for (int i = 0; i < messages.Count; i++)
			{
				if (((MqttPacket)messages[i]).G() == msgId)
				{
					// The first entry with the id wins, so duplicate ids resolve to the oldest
					// queued packet.
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Validates the value of the QoS.
		/// </summary>
		/// <param name="qos">A numeric value between 0 and 2 inclusive.</param>
		private void ValidateQoS(int qos)
		{
			if (qos > 2 || qos < 0)
			{
				throw new ArchiveException(INVALID_QOS, "Invalid QoS; must be 0, 1, or 2.");
			}
		}

		/// <summary>
		/// Checks whether the server quota is exceeded or not
		/// </summary>
		private void CheckServerLimits(MqttPacket incoming)
		{
			// Check the number of QoS 1 and QoS 2 unacked publications the Server has sent
			int index = connAckPropIds.q("ReceiveMaximum");
			// ReceiveMaximum caps the number of unacknowledged outgoing QoS 1 and QoS 2
			// publications. Every packet is refused once the queue is over the limit.
			if (index >= 0 && connAckPropVals.y(index) < outgoingPackets.Count)
			{
				throw new ArchiveException(Fail_Connected_Broker, "The number of QoS 1 and QoS 2 unacked publications exceeds Server's Receive Maximum limitation");
			}

			// Check the server's Maximum QoS
			index = connAckPropIds.q("MaximumQoS");
			if (incoming.L() == PUBLISH && index >= 0)
			{
				int qos = connAckPropVals.y(index);
				if (incoming.t() > qos)
				{
					throw new ArchiveException(Fail_Connected_Broker, "The QoS level of the current publications exceeds Server's Maximin QoS limitation");
				}
			}
			// Check the server's Maximum packet size
			index = connAckPropIds.q("MaximumPacketSize");
			// The whole encoded packet, including the fixed header, is compared with the broker's
			// MaximumPacketSize.
			if (index >= 0 && connAckPropVals.y(index) < incoming.dj().Length)
			{
				throw new ArchiveException(Fail_Connected_Broker, "The size of the current packet Server's Maximin Packet Size limitation");
			}

		}

		/// <summary>
		/// Checks whether the client quota is exceeded or not
		/// </summary>
		private void CheckClientLimits(MqttPacket incoming)
		{
			// Check the number of QoS 1 and QoS 2 unacked publications the client has received
			int index = connPropIds.q("ReceiveMaximum");
			// The same cap applies to held incoming QoS 1 and QoS 2 messages, counted when the
			// next packet arrives.
			if (index >= 0 && connPropVals.y(index) < incomingMessages.Count)
			{
				throw new ArchiveException(Fail_Connected_Broker, "The number of QoS 1 and QoS 2 unacked publications exceeds Client's Receive Maximum limitation");
			}
			// If the size of the packet exceed the Client's Maximum Packet size, the client MUST disconnect.
			index = connPropIds.q("MaximumPacketSize");
			if (index >= 0 && connPropVals.y(index) < incoming.dj().Length)
			{
				throw new ArchiveException(Fail_Connected_Broker, "The size of the current packet Client's Maximin Packet Size limitation");
			}
		}

		/// <summary>
        /// Convert an error code into a string representation.
		/// </summary>
        /// <param name="returnCode">The error code received during a connection.</param>
		/// <returns>A string explaining the error code that was provided/</returns>
		private String GetConnectReturnCodeMessage(int returnCode)
		{
            if (returnCode == 0x02)
                return "The Client identifier is correct UTF-8 but not allowed by the Server";
            if (returnCode == 0x01)
                return "The Server does not support the level of the MQTT protocol requested by the Client";
            if (returnCode == 0x03)
                return "The Network Connection has been made but the MQTT service is unavailable";
            if (returnCode == 0x04)
                return "The data in the user name or password is malformed";
            if (returnCode == 0x05)
                return "The Client is not authorized to connect";
			return "Unknown connection return code";
		}
		
		/// <summary>
        /// Convert an MQTT-V5 error code into a string representation.
		/// </summary>
        /// <param name="returnCode">The error code received during a connection.</param>
		/// <returns>A string explaining the reason code that was provided/</returns>
		public static String GetConnectReasonMessage(int returnCode)
		{
            if (returnCode == 0x80)
                return "(0x80)The Server does not wish to reveal the reason for the failure, or none of the other Reason Codes apply.";
            if (returnCode == 0x81)
                return "(0x81)Data within the CONNECT packet could not be correctly parsed.";
            if (returnCode == 0x82)
                return "(0x82)Data in the CONNECT packet does not conform to this specification.";
            if (returnCode == 0x83)
                return "(0x83)The CONNECT is valid but is not accepted by this Server.";
            if (returnCode == 0x84)
                return "(0x84)The Server does not support the version of the MQTT protocol requested by the Client.";
            if (returnCode == 0x85)
                return "(0x85)The Client Identifier is a valid string but is not allowed by the Server.";
            if (returnCode == 0x86)
                return "(0x86)The Server does not accept the User Name or Password specified by the Client.";
            if (returnCode == 0x87)
                return "(0x87)The Client is not authorized to connect.";
            if (returnCode == 0x88)
                return "(0x88)The MQTT Server is not available.";
            if (returnCode == 0x89)
                return "(0x89)The Server is busy. Try again later.";
            if (returnCode == 0x8A)
                return "(0x8A)This Client has been banned by administrative action. Contact the server administrator.";
            if (returnCode == 0x8C)
                return "(0x8C)The authentication method is not supported or does not match the authentication method currently in use.";
            if (returnCode == 0x90)
                return "(0x90)The Will Topic Name is not malformed, but is not accepted by this Server.";
            if (returnCode == 0x95)
                return "(0x95)The CONNECT packet exceeded the maximum permissible size.";
            if (returnCode == 0x97)
                return "(0x97)An implementation or administrative imposed limit has been exceeded.";
            if (returnCode == 0x99)
                return "(0x99)The Will Payload does not match the specified Payload Format Indicator.";
            if (returnCode == 0x9A)
                return "(0x9A)The Server does not support retained messages, and Will Retain was set to 1.";
            if (returnCode == 0x9B)
                return "(0x9B)The Server does not support the QoS set in Will QoS.";
            if (returnCode == 0x9C)
                return "(0x9C)The Client should temporarily use another server.";
            if (returnCode == 0x9D)
                return "(0x9D)The Client should permanently use another server.";
            if (returnCode == 0x9F)
                return "(0x9F)The connection rate limit has been exceeded.";
            
			return "(" + returnCode + ")Unknown reason code.";
		}

        /// <summary>
        /// Convert a reason code in the DISCONNECT into a string representation.
        /// </summary>
        /// <param name="returnCode">The error code received during a disconnect.</param>
        /// <returns>A string explaining the reason code that was provided/</returns>
		public static String GetDisconnectReasonMessage(int returnCode)
        {
            if (returnCode == 0x80)
                return "(0x80)The Connection is closed but the sender either does not wish to reveal the reason, or none of the other Reason Codes apply.";
            if (returnCode == 0x81)
                return "(0x81)The received packet does not conform to this specification.";
            if (returnCode == 0x82)
                return "(0x82)An unexpected or out of order packet was received.";
            if (returnCode == 0x83)
                return "(0x83)The packet received is valid but cannot be processed by this implementation.";
            if (returnCode == 0x87)
                return "(0x87)The request is not authorized.";
            if (returnCode == 0x89)
                return "(0x89)The Server is busy and cannot continue processing requests from this Client.";
            if (returnCode == 0x8B)
                return "(0x8B)The Server is shutting down.";
            if (returnCode == 0x8D)
                return "(0x8D)The Connection is closed because no packet has been received for 1.5 times the Keepalive time.";
            if (returnCode == 0x8E)
                return "(0x8E)Another Connection using the same ClientID has connected causing this Connection to be closed.";
            if (returnCode == 0x8F)
                return "(0x8F)The Topic Filter is correctly formed, but is not accepted by this Sever.";
            if (returnCode == 0x90)
                return "(0x90)The Topic Name is correctly formed, but is not accepted by Server.";
            if (returnCode == 0x93)
                return "(0x93)The Server has received more than Receive Maximum publication for which it has not sent PUBACK or PUBCOMP.";
            if (returnCode == 0x94)
                return "(0x94)The Server has received a PUBLISH packet containing a Topic Alias which is greater than the Maximum Topic Alias it sent in the CONNECT or CONNACK packet.";
            if (returnCode == 0x95)
                return "(0x95)The packet size is greater than Maximum Packet Size for Server.";
            if (returnCode == 0x96)
                return "(0x96)The received data rate is too high.";
            if (returnCode == 0x97)
                return "(0x97)An implementation or administrative imposed limit has been exceeded.";
            if (returnCode == 0x98)
                return "(0x98)The Connection is closed due to an administrative action.";
            if (returnCode == 0x99)
                return "(0x99)The payload format does not match the one specified by the Payload Format Indicator.";
            if (returnCode == 0x9A)
                return "(0x9A)The Server has does not support retained messages.";
            if (returnCode == 0x9B)
                return "(0x9B)The Server has does not support retained messages.";
            if (returnCode == 0x9C)
                return "(0x9C)The Client should temporarily change its Server.";
            if (returnCode == 0x9D)
                return "(0x9D)The Server is moved and the Client should permanently change its server location.";
            if (returnCode == 0x9E)
                return "(0x9E)The Server does not support Shared Subscriptions.";
            if (returnCode == 0x9F)
                return "(0x9F)This connection is closed because the connection rate is too high.";
            if (returnCode == 0xA0)
                return "(0xA0)The maximum connection time authorized for this connection has been exceeded.";
            if (returnCode == 0xA1)
                return "(0xA1)The Server does not support Subscription Identifiers; the subscription is not accepted.";
            if (returnCode == 0xA2)
                return "(0xA2)The Server does not support Wildcard Subscriptions; the subscription is not accepted.";

			return "(" + returnCode + ")Unknown disconnect reason code.";
        }
		
        /// <summary>
        /// Convert a reason code in the ACK packets into a string representation.
        /// </summary>
        /// <param name="returnCode">The error code received during a ACK packets.</param>
        /// <returns>A string explaining the reason code that was provided/</returns>
        public static String GetPublishReasonMessage(int returnCode)
        {
            if (returnCode == MQTT_REASON_CODE_NO_MATCHING_SUBSCRIBERS)
                return "(0x10)No matching subscribers.";
            if (returnCode == MQTT_REASON_CODE_UNSPECIFIED)
                return "(0x80)Unspecified error.";
            if (returnCode == MQTT_REASON_CODE_IMPLEMENT_SPECIFIC_ERR)
                return "(0x83)Implementation specific error.";
            if (returnCode == MQTT_REASON_CODE_NOT_AUTHORIZED)
                return "(0x87)Not authorized.";
            if (returnCode == MQTT_REASON_CODE_INVALID_TOPIC_NAME)
                return "(0x90)Topic Name invalid.";
            if (returnCode == MQTT_REASON_CODE_PKT_ID_IN_USE)
                return "(0x91)Packet Identifier in use.";
            if (returnCode == MQTT_REASON_CODE_PKT_ID_NOT_FOUND)
                return "(0x92)Packet Identifier not found.";
            if (returnCode == MQTT_REASON_CODE_QUOTA_EXCEEDED)
                return "(0x97)Quota exceeded.";
            if (returnCode == MQTT_REASON_CODE_PAYLOAD_FORMAT_INVALID)
                return "(0x99)Payload format invalid.";

			return "(" + returnCode + ")Unknown reason code.";
        }

        /// <summary>
        /// Convert an error code in SUBACK/UNSUBACK into a string representation.
        /// </summary>
        /// <param name="returnCode">The error code received during a SUBACK/UNSUBACK.</param>
        /// <returns>A string explaining the error code that was provided/</returns>
		private String GetSubscribeReasonMessage(int returnCode)
		{
            if (returnCode == 0x00)
                return "(0x00)Granted QoS 0.";
            if (returnCode == 0x01)
                return "(0x01)Granted QoS 1.";
            if (returnCode == 0x02)
                return "(0x02)Granted QoS 2.";
			if (returnCode == MQTT_REASON_CODE_NO_SUBSCRIPTION)
                return "(0x11)(0x11)No subscription existed.";
			if (returnCode == MQTT_REASON_CODE_UNSPECIFIED)
                return "(0x80)Unspecified error.";
			if (returnCode == MQTT_REASON_CODE_IMPLEMENT_SPECIFIC_ERR)
                return "(0x83)Implementation specific error.";
			if (returnCode == MQTT_REASON_CODE_NOT_AUTHORIZED)
                return "(0x87)Not authorized.";
			if (returnCode == MQTT_REASON_CODE_INVALID_TOPIC_FILTER)
                return "(0x8F)Topic Filter invalid.";
			if (returnCode == MQTT_REASON_CODE_PKT_ID_IN_USE)
                return "(0x91)Packet Identifier in use.";
			if (returnCode == MQTT_REASON_CODE_QUOTA_EXCEEDED)
                return "(0x97)Quota exceeded.";
			if (returnCode == MQTT_REASON_CODE_SHARED_SUB_NOT_SUPPORT)
                return "(0x9E)Shared Subscriptions not supported.";
            if (returnCode == MQTT_REASON_CODE_SUB_ID_NOT_SUPPORT)
                return "(0xA1)Subscription Identifiers not supported.";
            if (returnCode == MQTT_REASON_CODE_WILDCARD_SUB_NOT_SUPPORT)
                return "(0xA2)Wildcard Subscriptions not supported.";

			return "(" + returnCode + ")Unknown reason code.";
		}

		/// <summary>
        /// Convert an MQTTProperty name into the index of MQTTProperty list.
		/// </summary>
        /// <param name="memberList">MQTTProperty lists</param>
        /// <param name="name">member name of a specific MQTTProperty</param>
		/// <returns>the index of MQTTProperty list</returns>
		private int GetMqttPropertyIndex(StringList memberList, String name)
		{
			for (int i = 0; i < memberList.K(); i++) {
				if (StringUtil2.Kh(memberList.W(i), name))
					return i;
			}
			return -1;
		}


		/// <summary>
        /// Replace or add a MQTTProperty member and its value.
		/// </summary>
        /// <param name="propIds">MQTTProperty member ID list</param>
        /// <param name="propVals">MQTTProperty member value list</param>
        /// <param name="memberName">the member name needed to update</param>
        /// <param name="valName">value needed to be updated</param>
		private void UpdateMqttPropertiesMember(StringList propIds, StringList propVals, String memberName, String valName)
		{
			int i = GetMqttPropertyIndex(propIds, memberName);
			// A missing member is appended to both lists at the same index. An existing member's
			// value is replaced in place.
			if (i < 0){
				propIds.X(memberName);
				propVals.X(valName);
				return;
			}
			propVals.xT(i, valName);
		}

		private void ProcessTransport(int timeoutMs)
		{
			if (isWebSocket) {
				client.pr(timeoutMs);
			} else {
				base.ProcessLoop(timeoutMs);
			}
		}

		/// <summary>
		/// Socket connection state check.
		/// </summary>
		/// <returns>True if Socket is connected, False otherwise</returns>
		private bool IsSocketConnected()
		{
			return !isWebSocket ? base.IsConnected() : client.Ik();
		}

		/// <summary>
		/// Checks whether the transport can send data.
		/// </summary>
		/// <returns>True if data can be sent, False otherwise</returns>
		private bool IsSocketWritable()
		{
			return !isWebSocket ? base.IsWritable() : client.kx();
		}

		/// <summary>
		/// Socket release for internal connect and disconnect call.
		/// </summary>
		/// <param name="releaseSocket">Flag to release socket or set brokerstate as disconnected</param>
		/// <param name="isDisconnecting">Flag to handle control packet while socket release</param>
		private void ReleaseSocket(bool releaseSocket, bool isDisconnecting)
		{
			if (isWebSocket) {
				client.s(releaseSocket, isDisconnecting);
			} else {
				base.s(releaseSocket, isDisconnecting);
			}
		}

		/// <summary>
		/// Gets the number of bytes sent by the last partial send.
		/// </summary>
		private int GetBytesSent()
		{
			return !isWebSocket ? base.kf() : client.kf();
		}

		/// <summary>
		/// Opens or closes the transport connection to the broker.
		/// </summary>
		private void OpenTransport(bool auto)
		{
			if (isWebSocket)
			{
				if (auto)
				{
					client.fd(GetClientName());
					client.fE(kp());
					client.vA(GetServerUri());
					if (Jp() > 0) {
						client.vH(Jp());
					}
					client.qv(Jb());
					client.fU(kl());
					client.qi(Jy());
					client.po(xl());
					client.qq(Jc());
					client.wQ(true);
				}
				else
				{
					client.e();
				}
			}
			else
			{
				if (auto)
				{
					base.SetRemoteHost(GetServerUri());
				}
				base.ConnectIfNeeded(auto);
			}
		}

		/// <summary>
		/// Function to send packet.
		/// </summary>
		/// <param name="data">Packet to send</param>
		private void SendBytes(byte[] data)
		{
			if (isWebSocket)
			{
				client.ql(data);
			}
			else
			{
				SendRaw(data);
			}
		}

		private void ReportError(System.Exception exc)
		{
			if (isWebSocket)
			{
				client.wT(exc);
			} 
			else
			{
				base.wT(exc);
			}
		}

		private void CheckTransport()
		{
			if (isWebSocket)
			{
				client.xT();
			}
			else
			{
				base.CheckPendingError();
			}
		}

		/// <summary>
		/// Trace the packet header.
		/// </summary>
		/// <param name="packet">the MQTT package to print out</param>
		/// <param name="outgoing">the sending or receiving flag</param>
		private void TracePacket(MqttPacket packet, bool outgoing)
		{
			// Packet traces are built only at log level 3 or higher.
			if (GetLogLevel() < LOG_LEVEL_PACKET)
				return; // Don't spend time building a string that is not going to be used
			
			TextBuffer buf = new TextBuffer();
			byte[] packetBytes = packet.dj(); 
			// The packet type is the high nibble of the first byte. For example, 0x30 gives 3,
			// which is PUBLISH.
			int packetType = packetBytes[0] >> 4 & 0x0F;
			buf.O("[MQTT] %s packet type (%d) %s.\r\n", new object[]{(outgoing ? "Outgoing" : "Incoming"), packetType, MqttPacket.v(packetType)});
			buf.HF(packetBytes);
			NotifyLog(LOG_LEVEL_PACKET, buf.i(), "Packet");
		}  

		/// <summary>
		/// debug info
		/// </summary>
		/// <param name="message">debug string</param>
		private void LogInfo(String message)
		{
			Log(LOG_LEVEL_INFO, message, "Info");
		}

		/// <summary>
		/// debug info
		/// </summary>
		/// <param name="message">debug string</param>
		/// <param name="eventType">reconnection trigger</param>
		private void LogWarning(String message, String eventType)
		{
			Log(LOG_LEVEL_WARN1, message, eventType);
		}
		
		/// <summary>
		/// debug info
		/// </summary>
		/// <param name="message">debug string</param>
		/// <param name="eventType">event name</param>
		private void LogError(String message, String eventType)
		{
			Log(LOG_LEVEL_ERROR, message, eventType);
		}
		
		/// <summary>
		/// debug info
		/// </summary>
		private void Log(int logLevel, String message, String eventType)
		{
			// Messages more verbose than the current log level are dropped.
			if (logLevel > GetLogLevel()) return; // Ignore logging at a greater verbosity.					
			NotifyLog(logLevel, message, eventType);
		}

		// Names of the publication states.
        private static string[] StateNames = {"OUTGOING_WAIT_PUBACK", "OUTGOING_WAIT_PUBREC", "OUTGOING_SEND_PUBREL",
                "OUTGOING_WAIT_PUBCOMP", "OUTGOING_SEND_FINISH", "INCOMING_SEND_PUBACK", "INCOMING_SEND_PUBREC",
                "INCOMING_WAIT_PUBREL", "INCOMING_SEND_PUBCOMP", "INCOMING_RECV_FINISH"};

	}
}
