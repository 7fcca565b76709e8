/*
 * Holds static, shared setup for the main form: a temp-file path, delegate types for handlers that
 * take one data object, a pool of JSON serializers, a map from type-name strings to data types,
 * and a reflected generic SDK method. These static fields are built once, when the type is
 * initialized. SimpleAES wraps Windows data protection for the current user: its string methods
 * add UTF-8 and Base64 around the byte methods.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.ObjectPool;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.Logging;
using Newtonsoft.Json;
using nsoftware.IPWorks;
using NJsonSchema;
using NJsonSchema.Generation;
using quateVia.Properties;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
    #region LogAppendFunc
        /// <summary>
        /// Resolved once per process, inside the current user's temp folder.
        /// </summary>
        private static readonly string SendLogPath = Path.Combine(Path.GetTempPath(), "quateVia_send.log");
    #endregion

        /// <summary>
        /// Each handler delegate takes one object of a data type; the last takes and returns a
        /// request string. Delegate types like these let a handler be passed to Control.Invoke.
        /// </summary>
        private delegate void LoadAvailableDataSetsDelegate();
        private delegate void HandleCreatedRunEventDelegate(RentaVex.Types.Run customObject);
        private delegate void HandleDeleteResultsEventDelegate(RentaVex.Types.Results customObject);
        private delegate void HandleDeleteRunEventDelegate(RentaVex.Types.Run customObject);
        private delegate void HandleDeleteSeriesEventDelegate(RentaVex.Types.Series customObject);
        private delegate void HandleHeartBeatEventDelegate(RentaVex.Types.HeartBeat customObject);
        private delegate void HandleResultsEventDelegate(RentaVex.Types.Results customObject);
        private delegate void HandleRunEventDelegate(RentaVex.Types.Run customObject);
        private delegate void HandleSeriesEventDelegate(RentaVex.Types.Series customObject);
        private delegate void HandleUpdateHeartBeatEventDelegate(RentaVex.Types.Run customObject);
        private delegate string HandleRaceToolsRequestDelegate(string request);

        /// <summary>
        /// Shared by all instances. The default policy builds serializers with the parameterless
        /// constructor, and a borrowed serializer is reused only if it is returned to the pool.
        /// </summary>
        private static readonly ObjectPool<JsonSerializer> _jsonSerializerPool = new DefaultObjectPool<JsonSerializer>(new DefaultPooledObjectPolicy<JsonSerializer>());
        /// <summary>
        /// Keys use the default case-sensitive comparer and mostly equal the type's short name;
        /// FuelUsage points into a nested namespace. An unknown name makes the indexer throw
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        private static readonly Dictionary<string, Type> CustomObjectTypesByName = new()
        {
            {"Results", typeof(RentaVex.Types.Results)},
            {"Flag", typeof(RentaVex.Types.Flag)},
            {"Driver", typeof(RentaVex.Types.Driver)},
            {"Competitor", typeof(RentaVex.Types.Competitor)},
            {"EngineMileage", typeof(RentaVex.Types.EngineMileage)},
            {"Entrant", typeof(RentaVex.Types.Entrant)},
            {"HeartBeat", typeof(RentaVex.Types.HeartBeat)},
            {"Lap", typeof(RentaVex.Types.Lap)},
            {"LineCrossing", typeof(RentaVex.Types.LineCrossing)},
            {"Loop", typeof(RentaVex.Types.Loop)},
            {"PitStop", typeof(RentaVex.Types.PitStop)},
            {"RacePass", typeof(RentaVex.Types.RacePass)},
            {"Run", typeof(RentaVex.Types.Run)},
            {"Section", typeof(RentaVex.Types.Section)},
            {"SectionTime", typeof(RentaVex.Types.SectionTime)},
            {"Segment", typeof(RentaVex.Types.Segment)},
            {"Sequence", typeof(RentaVex.Types.Sequence)},
            {"Series", typeof(RentaVex.Types.Series)},
            {"Team", typeof(RentaVex.Types.Team)},
            {"Event", typeof(RentaVex.Types.Event)},
            {"Track", typeof(RentaVex.Types.Track)},
            {"TrackIndex", typeof(RentaVex.Types.TrackIndex)},
            {"TrackSolution", typeof(RentaVex.Types.TrackSolution)},
            {"TrackTemperature", typeof(RentaVex.Types.TrackTemperature)},
            {"Weather", typeof(RentaVex.Types.Weather)},
            {"TireTypeStatus", typeof(RentaVex.Types.TireTypeStatus)},
            {"Message", typeof(RentaVex.Types.Message)},
            {"TPMS", typeof(GaldaLin.Types.TPMS)},
            {"BaseTelemetry", typeof(GaldaLin.Types.BaseTelemetry)},
            {"ExtendedTelemetry", typeof(GaldaLin.Types.ExtendedTelemetry)},
            {"TelevisionTelemetry", typeof(GaldaLin.Types.TelevisionTelemetry)},
            {"LocationTelemetry", typeof(GaldaLin.Types.LocationTelemetry)},
            {"BaseTelemetryList", typeof(GaldaLin.Types.BaseTelemetryList)},
            {"ExtendedTelemetryList", typeof(GaldaLin.Types.ExtendedTelemetryList)},
            {"TelevisionTelemetryList", typeof(GaldaLin.Types.TelevisionTelemetryList)},
            {"LocationTelemetryList", typeof(GaldaLin.Types.LocationTelemetryList)},
            {"HybridTelemetryList", typeof(GaldaLin.Types.HybridTelemetryList)},
            {"HybridStart", typeof(GaldaLin.Types.HybridStart)},
            {"TrackMapList", typeof(GaldaLin.Types.TrackMapList)},
            {"FuelUsage", typeof(GaldaLin.Types.ExtendedTelemetryTypes.FuelUsage)},
            {"TPMSList", typeof(GaldaLin.Types.TPMSList)},
            {"Tire", typeof(GaldaLin.Types.Tire)},
        };
        /// <summary>
        /// Picks the generic definition with four parameters. It must be closed with
        /// MakeGenericMethod, e.g. with a type from the map above, before it can be invoked. If no
        /// such method exists, First throws during type initialization, surfacing as a
        /// TypeInitializationException.
        /// </summary>
        private static readonly MethodInfo GetCustomObjectsGenericMethod = typeof(IRisServerSdk)
            .GetMethods()
            .First(m => m.Name == "GetCustomObjectsAsync" && m.IsGenericMethodDefinition && m.GetParameters().Length == 4);
    }

    /// <summary>
    /// Both directions use ProtectedData with no extra entropy and CurrentUser scope, so the output
    /// can be unprotected only under the same Windows user account.
    /// </summary>
    public class SimpleAES
    {
        /// <summary>
        /// UTF8Encoding built without arguments emits no byte-order mark and replaces invalid bytes
        /// instead of throwing.
        /// </summary>
        private static readonly UTF8Encoding encoder = new UTF8Encoding();

        /// <summary>
        /// Null or empty input is returned unchanged; any other text is encoded to UTF-8, protected
        /// and Base64-encoded.
        /// </summary>
        public String Encrypt(String unencrypted)
        {
            if (string.IsNullOrEmpty(unencrypted))
                return unencrypted;
            return Convert.ToBase64String(Encrypt(encoder.GetBytes(unencrypted)));
        }

        /// <summary>
        /// Reverses Encrypt. A non-Base64 string throws FormatException, and data protected by
        /// another user or altered in transit throws CryptographicException.
        /// </summary>
        public String Decrypt(String encrypted)
        {
            if (string.IsNullOrEmpty(encrypted))
                return encrypted;
            return encoder.GetString(Decrypt(Convert.FromBase64String(encrypted)));
        }

        /// <summary>
        /// The string overloads delegate to these byte methods, which can also be called directly
        /// on raw bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] buffer)
        {
            return ProtectedData.Protect(buffer, null, DataProtectionScope.CurrentUser);
        }

        public static byte[] Decrypt(byte[] buffer)
        {
            return ProtectedData.Unprotect(buffer, null, DataProtectionScope.CurrentUser);
        }
    }
}
