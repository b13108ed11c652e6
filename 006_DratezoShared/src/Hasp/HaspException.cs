/*
 * Turns a status code from the licensing key into an exception whose message is a localized text
 * looked up from that code, and keeps the code across serialization. HaspProtection.Login raises
 * it with the status of its failing login. The status is held in a property that only the
 * constructors set. GetObjectData writes it under the key "Status", and the serialization
 * constructor reads it back under that key. Message ignores the base message and maps each known
 * status to a resource string.
 */
using System;
using System.Runtime.Serialization;
using Aladdin.HASP;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Hasp
{
    /// <summary>
    /// The attribute, the (info, context) constructor and the GetObjectData override together let
    /// the exception round-trip through serialization with its Status intact.
    /// </summary>
    [Serializable]
    public class HaspException : Exception
    {
        /// <summary>
        /// The base Exception is built without a message text; the overridden Message supplies the
        /// text from Status instead.
        /// </summary>
        public HaspException(HaspStatus status)
        {
            this.Status = status;
        }

        public HaspException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value that GetObjectData stored under "Status"; if the key is renamed on
            // only one side, GetValue throws while deserializing.
            Status = (HaspStatus) info.GetValue("Status", typeof (HaspStatus));
        }

        public override string Message
        {
            get
            {
                // Each listed status maps to its own resource text; StatusOk has an entry too,
                // although Login raises the exception only for a status other than StatusOk.
                switch (Status)
                {
                    case HaspStatus.StatusOk:
                        return Resources.HASP_STATUS_OK;
                    case HaspStatus.HaspNotFound:
                        return Resources.HASP_HASP_NOT_FOUND;
                    case HaspStatus.FeatureNotFound:
                        return Resources.HASP_FEATURE_NOT_FOUND;
                    case HaspStatus.TypeNotImplemented:
                        return Resources.HASP_FEATURE_TYPE_NOT_IMPL;
                    case HaspStatus.TooManyApps:
                        return Resources.HASP_TMOF;
                    case HaspStatus.InsufMem:
                        return Resources.HASP_INSUF_MEM;
                    case HaspStatus.InvalidVcode:
                        return Resources.HASP_INV_VCODE;
                    case HaspStatus.NoDriver:
                        return Resources.HASP_NO_DRIVER;
                    case HaspStatus.NoVlibSupport:
                        return Resources.HASP_NO_VLIB;
                    case HaspStatus.InvalidVlib:
                        return Resources.HASP_INV_VLIB;
                    case HaspStatus.OldDriver:
                        return Resources.HASP_OLD_DRIVER;
                    case HaspStatus.UnknownVcode:
                        return Resources.HASP_UNKNOWN_VCODE;
                    case HaspStatus.FeatureExpired:
                        return Resources.HASP_FEATURE_EXPIRED;
                    case HaspStatus.TooManyUsers:
                        return Resources.HASP_TOO_MANY_USERS;
                    case HaspStatus.OldLicenseManager:
                        return Resources.HASP_OLD_LM;
                    case HaspStatus.DeviceError:
                        return Resources.HASP_DEVICE_ERR;
                    case HaspStatus.TimeError:
                        return Resources.HASP_TIME_ERR;
                    case HaspStatus.TsDetected:
                        return Resources.HASP_TS_DETECTED;
                    case HaspStatus.HaspHardwareModified:
                        return Resources.HASP_HARDWARE_MODIFIED;
                    case HaspStatus.CommunicationError:
                        return Resources.HASP_LOCAL_COMM_ERR;
                    case HaspStatus.RemoteCommunicationError:
                        return Resources.HASP_REMOTE_COMM_ERR;
                    case HaspStatus.NoApiDyLib:
                        return Resources.HASP_NO_API_DYLIB;
                    // Any status that has no case here yields an empty message, so a newly handled
                    // status needs both a case and a resource string to produce readable text.
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The private setter means the value comes only from the constructor argument or from the
        /// serialized data.
        /// </summary>
        public HaspStatus Status { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first so that base(info, context) in the deserializing
            // constructor restores the Exception fields before Status is read.
            base.GetObjectData(info, context);
            info.AddValue("Status", Status);
        }
    }
}
