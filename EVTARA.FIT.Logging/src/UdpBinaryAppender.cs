/*
 * Sends log4net events over UDP as serialized bytes rather than laid-out text. ActivateOptions
 * resolves the target address and builds both serializers, and Append relies on them. Append fixes
 * the event's fields and serializes it in the chosen BinaryFormat. If the result exceeds
 * MaxPayloadSize, Append swaps in a placeholder message and serializes again. It then sends either
 * one datagram or a length-prefixed packet split into SendBufferSize chunks.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using log4net.Core;
using log4net.Appender;
using System.Text;
using System.Net;

namespace EVTARA.FIT.Logging
{
    public class UdpBinaryAppender : UdpAppender
    {
        private BinaryFormatter _serializer;
        private FITBinaryFormatter _fitBinFormatter;
        //this is used to lazily attach item to the logginevent.
        private static FixFlags _MyFix = FixFlags.Message
            | FixFlags.ThreadName | FixFlags.LocationInfo |
            FixFlags.Exception | FixFlags.Properties;
        /// <summary>
        /// Defaults to DotNet, the enum's first value, until configured.
        /// </summary>
        private BinaryFormat _binaryFormat;

        public override void ActivateOptions()
        {
            // A textual address is parsed only when no IPAddress was set directly; it must run
            // before the base call, which builds the endpoint from RemoteAddress.
            if (this.RemoteAddress == null && !String.IsNullOrWhiteSpace(this.RemoteAddressString))
                this.RemoteAddress = IPAddress.Parse(this.RemoteAddressString);
            base.ActivateOptions();
            // Both serializers are created here, so Append cannot work before ActivateOptions has
            // run.
            _serializer = new BinaryFormatter();
            _fitBinFormatter = new FITBinaryFormatter();
        }

        public BinaryFormat BinaryFormat 
        { 
            get
            {
                return _binaryFormat;
            }
            set 
            { 
                _binaryFormat = value;
            }
        }

        public string RemoteAddressString { get; set; }

        /// <summary>
        /// Zero or negative turns trimming off; see TrimToMaxSize.
        /// </summary>
        public int MaxPayloadSize { get; set; }

        protected override void Append(LoggingEvent loggingEvent)
        {
            //for efficiency we dont serialize the inner strings,we also don't serialize
            //the subtypes, so that we can be sure of the format for similar log devices
            //like background log scraper
            //we also want to use the same time format that everyone else uses, so we lazily
            //load items.
            loggingEvent.Fix = _MyFix;
            byte[] data = Serialize(loggingEvent);
            data = TrimToMaxSize(loggingEvent, data);


            // With no chunk size set, the whole payload goes out as one datagram with no length
            // prefix.
            if(SendBufferSize <= 0)
                Client.Send(data, data.Length, RemoteEndPoint);
            else
            {
                // Chunked mode prepends a 4-byte length in machine byte order so the receiver can
                // reassemble; e.g. 10 data bytes with SendBufferSize 6 give a 14-byte packet sent
                // as chunks of 6, 6 and 2.
                byte[] fullPacket = new byte[data.Length + sizeof(int)];

                Array.Copy(BitConverter.GetBytes(data.Length), 0, fullPacket, 0, sizeof(int));
                Array.Copy(data, 0, fullPacket, sizeof(int), data.Length);

                for (int i = 0; i < fullPacket.Length; i += SendBufferSize)
                {
                    int size = Math.Min(fullPacket.Length - i, SendBufferSize);

                    byte[] chunk = new byte[size];
                    Array.Copy(fullPacket, i, chunk, 0, size);
                    Client.Send(chunk, chunk.Length, RemoteEndPoint);
                }
            }
        }

        private byte[] Serialize(LoggingEvent e)
        {
            // Any other value, that is FITBinary, falls through to the FIT formatter.
            if(_binaryFormat == BinaryFormat.DotNet)
            {
                MemoryStream stream = new MemoryStream();
                _serializer.Serialize(stream, e);
                return stream.ToArray();
            }

            MemoryStream stream2 = new MemoryStream();
            _fitBinFormatter.Serialize(e, stream2);
            return stream2.ToArray();
        }



        private byte[] TrimToMaxSize(LoggingEvent e, byte[] data)
        {
            // Only a positive limit that is exceeded triggers rebuilding; e.g. with MaxPayloadSize
            // 1000 a 1500-byte payload is re-serialized with a placeholder message.
            if (MaxPayloadSize > 0 && data.Length > MaxPayloadSize)
            {
                LoggingEventData eventData = e.GetLoggingEventData();

                var trimmedData = new LoggingEventData() {
                    Domain = eventData.Domain, 
                    ExceptionString = eventData.ExceptionString,
                    Identity = eventData.Identity, 
                    Level = eventData.Level,  LocationInfo = eventData.LocationInfo,
                    LoggerName = eventData.LoggerName, Message = eventData.Message,
                    Properties = eventData.Properties,
                    ThreadName = eventData.ThreadName, TimeStamp = eventData.TimeStamp,
                    UserName = eventData.UserName };

                // The message and exception text are dropped, while level, logger, time, location
                // and properties are kept.
                trimmedData.Message = "<<TOO LONG FOR UDP>>";
                trimmedData.ExceptionString = "";
                // Re-serialization uses the same BinaryFormat as the first attempt.
                return Serialize(new LoggingEvent(trimmedData));
            }
            return data;
        }

        /// <summary>
        /// No layout is configured because events are sent serialized, not rendered as text.
        /// </summary>
        protected override bool RequiresLayout
        {
            get { return false; }
        }


        #region optimization and tuning knobs

        /// <summary>
        /// This allows us to decrease the chance of a UDP packet overflowing.
        /// </summary>
       public int SendBufferSize { get; set; }

        #endregion
    }
}
