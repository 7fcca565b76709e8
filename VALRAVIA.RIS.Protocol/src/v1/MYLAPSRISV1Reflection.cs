#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace VALRAVIA.RIS.Protocol.v1 {
  
  /// <summary>
  /// Holds the descriptor. The runtime runs the static constructor at most once, before the first
  /// access to any member, so every reader of Descriptor sees the fully built value. If that
  /// constructor throws, for example on a corrupt Base64 blob or a table that does not match it,
  /// the failure surfaces as a TypeInitializationException. The same exception then repeats on
  /// every later access for the life of the application domain.
  /// </summary>
  public static class MYLAPSRISV1Reflection {
    #region Descriptor
    /// <summary>File descriptor for VALRAVIA.RIS.v1.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the cached field and does no work of its own. Building the descriptor has already
      // happened in the static constructor, which the runtime triggers on the first access to this
      // property.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned in exactly one place, the static constructor below, and never reassigned
    /// afterwards. Any caller that reaches this field has already passed type initialization, so it
    /// holds the descriptor built from the embedded data and the type table.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs in two steps whose order matters. First it turns the embedded text into the serialized
    /// descriptor bytes, then it builds the FileDescriptor from those bytes together with the CLR
    /// type table. Nothing is assigned until FromGeneratedCode returns. A failure in either step
    /// therefore leaves the field unset and makes the whole type unusable. Adding, removing or
    /// reordering a message or field means changing both the encoded bytes and the matching
    /// GeneratedClrTypeInfo entry together; otherwise descriptor building fails or binds properties
    /// to the wrong fields.
    /// </summary>
    static MYLAPSRISV1Reflection() {
      // string.Concat joins the quoted pieces into one Base64 string before decoding. The split
      // into short pieces only keeps source lines readable; the pieces carry no meaning of their
      // own. Convert.FromBase64String throws FormatException if the joined text is not valid
      // Base64, and that aborts type initialization. Editing even one character of any piece
      // changes the decoded bytes, and the resulting descriptor will then no longer match the type
      // table passed on the next call.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChNNWUxBUFMuUklTLnYxLnByb3RvEgpNWUxBUFMuUklTIkoKClJpc1JlcXVl",
            "c3QSFgoOQ29udmVyc2F0aW9uSWQYASABKAkSEwoLTWVzc2FnZVR5cGUYAiAB",
            "KAkSDwoHTWVzc2FnZRgDIAEoDCI7Cg9Db21tYW5kUmVzcG9uc2USFgoOQ29u",
            "dmVyc2F0aW9uSWQYASABKAkSEAoIRGF0YUpzb24YAiABKAkiOQoNUXVlcnlS",
            "ZXNwb25zZRIWCg5Db252ZXJzYXRpb25JZBgBIAEoCRIQCghEYXRhSnNvbhgC",
            "IAEoCSJjChFFeGNlcHRpb25SZXNwb25zZRIWCg5Db252ZXJzYXRpb25JZBgB",
            "IAEoCRIXCg9pc0ludGVybmFsRXJyb3IYAiABKAgSDAoEQ29kZRgDIAEoCRIP",
            "CgdNZXNzYWdlGAQgASgJImEKDExvZ2luQ29tbWFuZBIQCghVc2VybmFtZRgB",
            "IAEoCRIQCghQYXNzd29yZBgCIAEoCRISCgpDbGllbnROYW1lGAMgASgJEhkK",
            "EUNsaWVudERlc2NyaXB0aW9uGAQgASgJIg8KDUxvZ291dENvbW1hbmQiGgoY",
            "QWxsQ29ubmVjdGVkQ2xpZW50c1F1ZXJ5IhoKGFBlcmZvcm1hbmNlQ291bnRl",
            "cnNRdWVyeSIbChlDdXJyZW50Q29uZmlndXJhdGlvblF1ZXJ5IlUKHkNvbmZp",
            "Z3VyZVNlcnZlclNldHRpbmdzQ29tbWFuZBIYChBTZXJ2ZXJJZGVudGlmaWVy",
            "GAEgASgJEhkKEU1lc3NhZ2VRdWV1ZUxpbWl0GAIgASgFIkYKGkNvbmZpZ3Vy",
            "ZUxvZ1RhcmdldHNDb21tYW5kEhIKClVzZUNvbnNvbGUYASABKAgSFAoMRmls",
            "ZUxvY2F0aW9uGAIgASgJIjcKG0NvbmZpZ3VyZVByb2plY3Rpb25zQ29tbWFu",
            "ZBIYChBEaXNwYXRjaEludGVydmFsGAEgASgFIm4KHENvbmZpZ3VyZVNuYXBz",
            "aG90dGluZ0NvbW1hbmQSDwoHRW5hYmxlZBgBIAEoCBIQCghJbnRlcnZhbBgC",
            "IAEoBRIYChBNYXhpbXVtQmF0Y2hTaXplGAMgASgFEhEKCVRocmVzaG9sZBgE",
            "IAEoBSKNAQoOTGlzdGVuRW5kUG9pbnQSDwoHQWRkcmVzcxgBIAEoCRIMCgRQ",
            "b3J0GAIgASgFEhwKFE5ldHdvcmtJbnRlcmZhY2VDYXJkGAMgASgJEh4KFlNz",
            "bENlcnRpZmljYXRlRmlsZW5hbWUYBCABKAkSHgoWU3NsQ2VydGlmaWNhdGVQ",
            "YXNzd29yZBgFIAEoCSJWCh9Db25maWd1cmVMaXN0ZW5FbmRwb2ludHNDb21t",
            "YW5kEjMKD0xpc3RlbkVuZFBvaW50cxgBIAMoCzIaLk1ZTEFQUy5SSVMuTGlz",
            "dGVuRW5kUG9pbnQiHgocQ29uZmlndXJlQXNTdGFuZEFsb25lQ29tbWFuZCIa",
            "ChhDb25maWd1cmVBc01hc3RlckNvbW1hbmQiqgEKF0NvbmZpZ3VyZUFzU2xh",
            "dmVDb21tYW5kEh4KFk1hc3RlclNlcnZlcklkZW50aWZpZXIYASABKAkSEAoI",
            "VXNlcm5hbWUYAiABKAkSEAoIUGFzc3dvcmQYAyABKAkSGwoTTWFzdGVyU2Vy",
            "dmVyQWRkcmVzcxgEIAEoCRIYChBNYXN0ZXJTZXJ2ZXJQb3J0GAUgASgFEhQK",
            "DEhvbGRPZmZEZWxheRgGIAEoBSIdChtSZXF1ZXN0U2VydmVyUmVzdGFydENv",
            "bW1hbmQiRwoRQ3JlYXRlVXNlckNvbW1hbmQSEgoKSWRlbnRpZmllchgBIAEo",
            "CRIMCgROYW1lGAIgASgJEhAKCFBhc3N3b3JkGAMgASgJIjUKEU1vZGlmeVVz",
            "ZXJDb21tYW5kEhIKCklkZW50aWZpZXIYASABKAkSDAoETmFtZRgCIAEoCSIn",
            "ChFEZWxldGVVc2VyQ29tbWFuZBISCgpJZGVudGlmaWVyGAEgASgJIkEKFUNo",
            "YW5nZVBhc3N3b3JkQ29tbWFuZBIWCg5Vc2VySWRlbnRpZmllchgBIAEoCRIQ",
            "CghQYXNzd29yZBgCIAEoCSIrChdDaGFuZ2VNeVBhc3N3b3JkQ29tbWFuZBIQ",
            "CghQYXNzd29yZBgBIAEoCSJLChhBc3NpZ25Sb2xlc1RvVXNlckNvbW1hbmQS",
            "FgoOVXNlcklkZW50aWZpZXIYASABKAkSFwoPUm9sZUlkZW50aWZpZXJzGAIg",
            "AygJIk0KGlJldm9rZVJvbGVzRnJvbVVzZXJDb21tYW5kEhYKDlVzZXJJZGVu",
            "dGlmaWVyGAEgASgJEhcKD1JvbGVJZGVudGlmaWVycxgCIAMoCSI3Ch1Qcm9t",
            "b3RlVG9BZG1pbmlzdHJhdG9yQ29tbWFuZBIWCg5Vc2VySWRlbnRpZmllchgB",
            "IAEoCSIzChlEZW1vdGVUb05vcm1hbFVzZXJDb21tYW5kEhYKDlVzZXJJZGVu",
            "dGlmaWVyGAEgASgJIgwKClVzZXJzUXVlcnkiNAoQVXNlckNyZWF0ZWRFdmVu",
            "dBISCgpJZGVudGlmaWVyGAEgASgJEgwKBE5hbWUYAiABKAki9wIKFENsaWVu",
            "dENvbm5lY3RlZEV2ZW50EhAKCENsaWVudElkGAEgASgJEgwKBE5hbWUYAiAB",
            "KAkSEwoLRGVzY3JpcHRpb24YAyABKAkSEAoIVXNlcm5hbWUYBCABKAkSFwoP",
            "Q2xpZW50SXBBZGRyZXNzGAUgASgJEhcKD1NlcnZlcklwQWRkcmVzcxgGIAEo",
            "CRITCgtJc0VuY3J5cHRlZBgHIAEoCBITCgtDb25uZWN0ZWRBdBgIIAEoAxIV",
            "Cg1BZGRyZXNzRmFtaWx5GAkgASgJEhQKDFByb3RvY29sVHlwZRgKIAEoCRIS",
            "CgpTb2NrZXRUeXBlGAsgASgJEgsKA1R0bBgMIAEoBRIeChZJbmNvbWluZ01l",
            "c3NhZ2VzUXVldWVkGA0gASgFEh4KFk91dGdvaW5nTWVzc2FnZXNRdWV1ZWQY",
            "DiABKAUSFAoMTWVzc2FnZXNTZW50GA8gASgDEhgKEE1lc3NhZ2VzUmVjZWl2",
            "ZWQYECABKAMiKwoXQ2xpZW50RGlzY29ubmVjdGVkRXZlbnQSEAoIQ2xpZW50",
            "SWQYASABKAkiXAoTQ2xpZW50TG9nZ2VkSW5FdmVudBIQCghDbGllbnRJZBgB",
            "IAEoCRIMCgROYW1lGAIgASgJEhMKC0Rlc2NyaXB0aW9uGAMgASgJEhAKCFVz",
            "ZXJuYW1lGAQgASgJIlsKFENyZWF0ZURhdGFTZXRDb21tYW5kEhIKCklkZW50",
            "aWZpZXIYASABKAkSDAoEQ29kZRgCIAEoCRIMCgROYW1lGAMgASgJEhMKC0Rl",
            "c2NyaXB0aW9uGAQgASgJIlsKFE1vZGlmeURhdGFTZXRDb21tYW5kEhIKCklk",
            "ZW50aWZpZXIYASABKAkSDAoEQ29kZRgCIAEoCRIMCgROYW1lGAMgASgJEhMK",
            "C0Rlc2NyaXB0aW9uGAQgASgJIioKFERlbGV0ZURhdGFTZXRDb21tYW5kEhIK",
            "CklkZW50aWZpZXIYASABKAkiEgoQQWxsRGF0YVNldHNRdWVyeSJDChRQZXJt",
            "aXNzaW9uQXNzaWdubWVudBIrCgpQZXJtaXNzaW9uGAEgASgOMhcuTVlMQVBT",
            "LlJJUy5QZXJtaXNzaW9ucyJsChtEYXRhU2V0UGVybWlzc2lvbkFzc2lnbm1l",
            "bnQSGQoRRGF0YVNldElkZW50aWZpZXIYASABKAkSMgoKUGVybWlzc2lvbhgC",
            "IAEoDjIeLk1ZTEFQUy5SSVMuRGF0YVNldFBlcm1pc3Npb25zIpMBChVQZXJt",
            "aXNzaW9uQXNzaWdubWVudHMSNQoLUGVybWlzc2lvbnMYASADKAsyIC5NWUxB",
            "UFMuUklTLlBlcm1pc3Npb25Bc3NpZ25tZW50EkMKEkRhdGFTZXRQZXJtaXNz",
            "aW9ucxgCIAMoCzInLk1ZTEFQUy5SSVMuRGF0YVNldFBlcm1pc3Npb25Bc3Np",
            "Z25tZW50Im0KEUNyZWF0ZVJvbGVDb21tYW5kEhIKCklkZW50aWZpZXIYASAB",
            "KAkSDAoETmFtZRgCIAEoCRI2CgtQZXJtaXNzaW9ucxgDIAEoCzIhLk1ZTEFQ",
            "Uy5SSVMuUGVybWlzc2lvbkFzc2lnbm1lbnRzIm0KEU1vZGlmeVJvbGVDb21t",
            "YW5kEhIKCklkZW50aWZpZXIYASABKAkSDAoETmFtZRgCIAEoCRI2CgtQZXJt",
            "aXNzaW9ucxgDIAEoCzIhLk1ZTEFQUy5SSVMuUGVybWlzc2lvbkFzc2lnbm1l",
            "bnRzIicKEURlbGV0ZVJvbGVDb21tYW5kEhIKCklkZW50aWZpZXIYASABKAki",
            "DwoNQWxsUm9sZXNRdWVyeSIYChZBbGxMb2dJbmZvcm1hdGlvblF1ZXJ5Ij0K",
            "FERvd25sb2FkTG9nRmlsZVF1ZXJ5EhAKCEZpbGVuYW1lGAEgASgJEhMKC0Js",
            "b2NrTnVtYmVyGAIgASgFIisKDkV2ZW50TG9nc1F1ZXJ5EhkKEUZyb21Vbml4",
            "VGltZXN0YW1wGAEgASgDImwKGUNyZWF0ZUN1c3RvbU9iamVjdENvbW1hbmQS",
            "EgoKSWRlbnRpZmllchgBIAEoCRIZChFEYXRhU2V0SWRlbnRpZmllchgCIAEo",
            "CRIMCgRUeXBlGAMgASgJEhIKCk9iamVjdEpzb24YBCABKAkibAoZTW9kaWZ5",
            "Q3VzdG9tT2JqZWN0Q29tbWFuZBISCgpJZGVudGlmaWVyGAEgASgJEhkKEURh",
            "dGFTZXRJZGVudGlmaWVyGAIgASgJEgwKBFR5cGUYAyABKAkSEgoKT2JqZWN0",
            "SnNvbhgEIAEoCSJYChlEZWxldGVDdXN0b21PYmplY3RDb21tYW5kEhIKCklk",
            "ZW50aWZpZXIYASABKAkSGQoRRGF0YVNldElkZW50aWZpZXIYAiABKAkSDAoE",
            "VHlwZRgDIAEoCSJtChJDdXN0b21PYmplY3RzUXVlcnkSGQoRRGF0YVNldElk",
            "ZW50aWZpZXIYASABKAkSDAoEVHlwZRgCIAEoCRIaChJGcm9tU2VxdWVuY2VO",
            "dW1iZXIYAyABKAMSEgoKTWF4UmVzdWx0cxgEIAEoBSJCChdDdXN0b21PYmpl",
            "Y3RzQ291bnRRdWVyeRIMCgRUeXBlGAEgASgJEhkKEURhdGFTZXRJZGVudGlm",
            "aWVyGAIgASgJIlAKEUN1c3RvbU9iamVjdFF1ZXJ5EhkKEURhdGFTZXRJZGVu",
            "dGlmaWVyGAEgASgJEgwKBFR5cGUYAiABKAkSEgoKSWRlbnRpZmllchgDIAEo",
            "CSI3ChpDdXN0b21PYmplY3RUeXBlTmFtZXNRdWVyeRIZChFEYXRhU2V0SWRl",
            "bnRpZmllchgBIAEoCSJrChhDdXN0b21PYmplY3RDcmVhdGVkRXZlbnQSEgoK",
            "SWRlbnRpZmllchgBIAEoCRIZChFEYXRhU2V0SWRlbnRpZmllchgCIAEoCRIM",
            "CgRUeXBlGAMgASgJEhIKCk9iamVjdEpzb24YBCABKAkibAoZQ3VzdG9tT2Jq",
            "ZWN0TW9kaWZpZWRFdmVudBISCgpJZGVudGlmaWVyGAEgASgJEhkKEURhdGFT",
            "ZXRJZGVudGlmaWVyGAIgASgJEgwKBFR5cGUYAyABKAkSEgoKT2JqZWN0SnNv",
            "bhgEIAEoCSJXChhDdXN0b21PYmplY3REZWxldGVkRXZlbnQSEgoKSWRlbnRp",
            "ZmllchgBIAEoCRIZChFEYXRhU2V0SWRlbnRpZmllchgCIAEoCRIMCgRUeXBl",
            "GAMgASgJIjYKGVN1YnNjcmliZVRvRGF0YXNldENvbW1hbmQSGQoRRGF0YVNl",
            "dElkZW50aWZpZXIYASABKAkiOgodVW5zdWJzY3JpYmVGcm9tRGF0YXNldENv",
            "bW1hbmQSGQoRRGF0YVNldElkZW50aWZpZXIYASABKAkiZAoZUmVnaXN0ZXJK",
            "c29uU2NoZW1hQ29tbWFuZBIZChFEYXRhU2V0SWRlbnRpZmllchgBIAEoCRIY",
            "ChBDdXN0b21PYmplY3RUeXBlGAIgASgJEhIKCkpzb25TY2hlbWEYAyABKAki",
            "RgoPSnNvblNjaGVtYVF1ZXJ5EhkKEURhdGFTZXRJZGVudGlmaWVyGAEgASgJ",
            "EhgKEEN1c3RvbU9iamVjdFR5cGUYAiABKAkiHwodVHJhY2tDbGllbnRDb25u",
            "ZWN0aW9uc0NvbW1hbmQiJgokU3RvcFRyYWNraW5nQ2xpZW50Q29ubmVjdGlv",
            "bnNDb21tYW5kIlEKG1N0YXJ0U3luY2hyb25pemF0aW9uQ29tbWFuZBIeChZN",
            "YXN0ZXJTZXJ2ZXJJZGVudGlmaWVyGAEgASgJEhIKCkNoZWNrcG9pbnQYAiAB",
            "KAMiOQodSG9sZE9mZlN5bmNocm9uaXphdGlvbkNvbW1hbmQSGAoQSG9sZE9m",
            "ZkluU2Vjb25kcxgBIAEoBSJlCh1TeW5jaHJvbml6YXRpb25BdmFpbGFibGVF",
            "dmVudBIQCghDb21taXRJZBgBIAEoCRIQCghCdWNrZXRJZBgCIAEoCRIQCghT",
            "dHJlYW1JZBgDIAEoCRIOCgZFdmVudHMYBCADKAkiogEKCVBpbmdRdWVyeRIs",
            "CgRUeXBlGAEgASgOMh4uTVlMQVBTLlJJUy5QaW5nUXVlcnkuUGluZ1R5cGUS",
            "DwoHTWVzc2FnZRgCIAEoCSJWCghQaW5nVHlwZRIKCgZOb3JtYWwQABIiCh5S",
            "YWNlSW5mb3JtYXRpb25TZXJ2ZXJFeGNlcHRpb24QARIaChZJbnRlcm5hbEVy",
            "cm9yRXhjZXB0aW9uEAIiGAoWU2VydmVySW5mb3JtYXRpb25RdWVyeSrpAQoL",
            "UGVybWlzc2lvbnMSDwoLTWFuYWdlVXNlcnMQABIPCgtNYW5hZ2VSb2xlcxAB",
            "EhIKDk1hbmFnZURhdGFTZXRzEAISFwoTTWFuYWdlQ29uZmlndXJhdGlvbhAD",
            "Eg4KClF1ZXJ5UGluZ3MQBBIRCg1RdWVyeURhdGFTZXRzEAUSDgoKUXVlcnlS",
            "b2xlcxAGEhkKFVF1ZXJ5Q29ubmVjdGVkQ2xpZW50cxAHEhQKEERvd25sb2Fk",
            "TG9nRmlsZXMQCBITCg9TeW5jaHJvbml6YXRpb24QCRISCg5RdWVyeUV2ZW50",
            "TG9ncxAKKq0BChJEYXRhU2V0UGVybWlzc2lvbnMSFgoSQ3JlYXRlQ3VzdG9t",
            "T2JqZWN0EAASFgoSTW9kaWZ5Q3VzdG9tT2JqZWN0EAESFgoSRGVsZXRlQ3Vz",
            "dG9tT2JqZWN0EAISFQoRUXVlcnlDdXN0b21PYmplY3QQAxIhCh1TdWJzY3Jp",
            "YmVUb0N1c3RvbU9iamVjdEV2ZW50cxAEEhUKEU1hbmFnZUpzb25TY2hlbWFz",
            "EAVCTAoOY29tLm15bGFwcy5yaXNCH1JhY2VJbmZvcm1hdGlvblNlcnZlclBy",
            "b3RvY29sdjFIAaoCFk1ZTEFQUy5SSVMuUHJvdG9jb2wudjFiBnByb3RvMw=="));
      // The empty array means this descriptor depends on no other proto files. Enum types come
      // first (Permissions, DataSetPermissions), the null slot means no extensions, and then one
      // entry per message in descriptor order. Each entry gives the type, its Parser, property
      // names in field order (RisRequest gets ConversationId, MessageType, Message), oneof names
      // and nested enums. Field-less messages such as LogoutCommand pass null property names.
      // PingQuery is the only entry that lists a nested enum, PingType.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::VALRAVIA.RIS.Protocol.v1.Permissions), typeof(global::VALRAVIA.RIS.Protocol.v1.DataSetPermissions), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.RisRequest), global::VALRAVIA.RIS.Protocol.v1.RisRequest.Parser, new[]{ "ConversationId", "MessageType", "Message" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CommandResponse), global::VALRAVIA.RIS.Protocol.v1.CommandResponse.Parser, new[]{ "ConversationId", "DataJson" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.QueryResponse), global::VALRAVIA.RIS.Protocol.v1.QueryResponse.Parser, new[]{ "ConversationId", "DataJson" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ExceptionResponse), global::VALRAVIA.RIS.Protocol.v1.ExceptionResponse.Parser, new[]{ "ConversationId", "IsInternalError", "Code", "Message" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.LoginCommand), global::VALRAVIA.RIS.Protocol.v1.LoginCommand.Parser, new[]{ "Username", "Password", "ClientName", "ClientDescription" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.LogoutCommand), global::VALRAVIA.RIS.Protocol.v1.LogoutCommand.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.AllConnectedClientsQuery), global::VALRAVIA.RIS.Protocol.v1.AllConnectedClientsQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.PerformanceCountersQuery), global::VALRAVIA.RIS.Protocol.v1.PerformanceCountersQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CurrentConfigurationQuery), global::VALRAVIA.RIS.Protocol.v1.CurrentConfigurationQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureServerSettingsCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureServerSettingsCommand.Parser, new[]{ "ServerIdentifier", "MessageQueueLimit" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureLogTargetsCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureLogTargetsCommand.Parser, new[]{ "UseConsole", "FileLocation" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureProjectionsCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureProjectionsCommand.Parser, new[]{ "DispatchInterval" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureSnapshottingCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureSnapshottingCommand.Parser, new[]{ "Enabled", "Interval", "MaximumBatchSize", "Threshold" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ListenEndPoint), global::VALRAVIA.RIS.Protocol.v1.ListenEndPoint.Parser, new[]{ "Address", "Port", "NetworkInterfaceCard", "SslCertificateFilename", "SslCertificatePassword" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureListenEndpointsCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureListenEndpointsCommand.Parser, new[]{ "ListenEndPoints" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureAsStandAloneCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureAsStandAloneCommand.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureAsMasterCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureAsMasterCommand.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ConfigureAsSlaveCommand), global::VALRAVIA.RIS.Protocol.v1.ConfigureAsSlaveCommand.Parser, new[]{ "MasterServerIdentifier", "Username", "Password", "MasterServerAddress", "MasterServerPort", "HoldOffDelay" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.RequestServerRestartCommand), global::VALRAVIA.RIS.Protocol.v1.RequestServerRestartCommand.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CreateUserCommand), global::VALRAVIA.RIS.Protocol.v1.CreateUserCommand.Parser, new[]{ "Identifier", "Name", "Password" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ModifyUserCommand), global::VALRAVIA.RIS.Protocol.v1.ModifyUserCommand.Parser, new[]{ "Identifier", "Name" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DeleteUserCommand), global::VALRAVIA.RIS.Protocol.v1.DeleteUserCommand.Parser, new[]{ "Identifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ChangePasswordCommand), global::VALRAVIA.RIS.Protocol.v1.ChangePasswordCommand.Parser, new[]{ "UserIdentifier", "Password" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ChangeMyPasswordCommand), global::VALRAVIA.RIS.Protocol.v1.ChangeMyPasswordCommand.Parser, new[]{ "Password" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.AssignRolesToUserCommand), global::VALRAVIA.RIS.Protocol.v1.AssignRolesToUserCommand.Parser, new[]{ "UserIdentifier", "RoleIdentifiers" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.RevokeRolesFromUserCommand), global::VALRAVIA.RIS.Protocol.v1.RevokeRolesFromUserCommand.Parser, new[]{ "UserIdentifier", "RoleIdentifiers" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.PromoteToAdministratorCommand), global::VALRAVIA.RIS.Protocol.v1.PromoteToAdministratorCommand.Parser, new[]{ "UserIdentifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DemoteToNormalUserCommand), global::VALRAVIA.RIS.Protocol.v1.DemoteToNormalUserCommand.Parser, new[]{ "UserIdentifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.UsersQuery), global::VALRAVIA.RIS.Protocol.v1.UsersQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.UserCreatedEvent), global::VALRAVIA.RIS.Protocol.v1.UserCreatedEvent.Parser, new[]{ "Identifier", "Name" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ClientConnectedEvent), global::VALRAVIA.RIS.Protocol.v1.ClientConnectedEvent.Parser, new[]{ "ClientId", "Name", "Description", "Username", "ClientIpAddress", "ServerIpAddress", "IsEncrypted", "ConnectedAt", "AddressFamily", "ProtocolType", "SocketType", "Ttl", "IncomingMessagesQueued", "OutgoingMessagesQueued", "MessagesSent", "MessagesReceived" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ClientDisconnectedEvent), global::VALRAVIA.RIS.Protocol.v1.ClientDisconnectedEvent.Parser, new[]{ "ClientId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ClientLoggedInEvent), global::VALRAVIA.RIS.Protocol.v1.ClientLoggedInEvent.Parser, new[]{ "ClientId", "Name", "Description", "Username" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CreateDataSetCommand), global::VALRAVIA.RIS.Protocol.v1.CreateDataSetCommand.Parser, new[]{ "Identifier", "Code", "Name", "Description" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ModifyDataSetCommand), global::VALRAVIA.RIS.Protocol.v1.ModifyDataSetCommand.Parser, new[]{ "Identifier", "Code", "Name", "Description" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DeleteDataSetCommand), global::VALRAVIA.RIS.Protocol.v1.DeleteDataSetCommand.Parser, new[]{ "Identifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.AllDataSetsQuery), global::VALRAVIA.RIS.Protocol.v1.AllDataSetsQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.PermissionAssignment), global::VALRAVIA.RIS.Protocol.v1.PermissionAssignment.Parser, new[]{ "Permission" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DataSetPermissionAssignment), global::VALRAVIA.RIS.Protocol.v1.DataSetPermissionAssignment.Parser, new[]{ "DataSetIdentifier", "Permission" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.PermissionAssignments), global::VALRAVIA.RIS.Protocol.v1.PermissionAssignments.Parser, new[]{ "Permissions", "DataSetPermissions" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CreateRoleCommand), global::VALRAVIA.RIS.Protocol.v1.CreateRoleCommand.Parser, new[]{ "Identifier", "Name", "Permissions" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ModifyRoleCommand), global::VALRAVIA.RIS.Protocol.v1.ModifyRoleCommand.Parser, new[]{ "Identifier", "Name", "Permissions" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DeleteRoleCommand), global::VALRAVIA.RIS.Protocol.v1.DeleteRoleCommand.Parser, new[]{ "Identifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.AllRolesQuery), global::VALRAVIA.RIS.Protocol.v1.AllRolesQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.AllLogInformationQuery), global::VALRAVIA.RIS.Protocol.v1.AllLogInformationQuery.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DownloadLogFileQuery), global::VALRAVIA.RIS.Protocol.v1.DownloadLogFileQuery.Parser, new[]{ "Filename", "BlockNumber" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.EventLogsQuery), global::VALRAVIA.RIS.Protocol.v1.EventLogsQuery.Parser, new[]{ "FromUnixTimestamp" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CreateCustomObjectCommand), global::VALRAVIA.RIS.Protocol.v1.CreateCustomObjectCommand.Parser, new[]{ "Identifier", "DataSetIdentifier", "Type", "ObjectJson" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ModifyCustomObjectCommand), global::VALRAVIA.RIS.Protocol.v1.ModifyCustomObjectCommand.Parser, new[]{ "Identifier", "DataSetIdentifier", "Type", "ObjectJson" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.DeleteCustomObjectCommand), global::VALRAVIA.RIS.Protocol.v1.DeleteCustomObjectCommand.Parser, new[]{ "Identifier", "DataSetIdentifier", "Type" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectsQuery), global::VALRAVIA.RIS.Protocol.v1.CustomObjectsQuery.Parser, new[]{ "DataSetIdentifier", "Type", "FromSequenceNumber", "MaxResults" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectsCountQuery), global::VALRAVIA.RIS.Protocol.v1.CustomObjectsCountQuery.Parser, new[]{ "Type", "DataSetIdentifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectQuery), global::VALRAVIA.RIS.Protocol.v1.CustomObjectQuery.Parser, new[]{ "DataSetIdentifier", "Type", "Identifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectTypeNamesQuery), global::VALRAVIA.RIS.Protocol.v1.CustomObjectTypeNamesQuery.Parser, new[]{ "DataSetIdentifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectCreatedEvent), global::VALRAVIA.RIS.Protocol.v1.CustomObjectCreatedEvent.Parser, new[]{ "Identifier", "DataSetIdentifier", "Type", "ObjectJson" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectModifiedEvent), global::VALRAVIA.RIS.Protocol.v1.CustomObjectModifiedEvent.Parser, new[]{ "Identifier", "DataSetIdentifier", "Type", "ObjectJson" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.CustomObjectDeletedEvent), global::VALRAVIA.RIS.Protocol.v1.CustomObjectDeletedEvent.Parser, new[]{ "Identifier", "DataSetIdentifier", "Type" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.SubscribeToDatasetCommand), global::VALRAVIA.RIS.Protocol.v1.SubscribeToDatasetCommand.Parser, new[]{ "DataSetIdentifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.UnsubscribeFromDatasetCommand), global::VALRAVIA.RIS.Protocol.v1.UnsubscribeFromDatasetCommand.Parser, new[]{ "DataSetIdentifier" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.RegisterJsonSchemaCommand), global::VALRAVIA.RIS.Protocol.v1.RegisterJsonSchemaCommand.Parser, new[]{ "DataSetIdentifier", "CustomObjectType", "JsonSchema" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.JsonSchemaQuery), global::VALRAVIA.RIS.Protocol.v1.JsonSchemaQuery.Parser, new[]{ "DataSetIdentifier", "CustomObjectType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.TrackClientConnectionsCommand), global::VALRAVIA.RIS.Protocol.v1.TrackClientConnectionsCommand.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.StopTrackingClientConnectionsCommand), global::VALRAVIA.RIS.Protocol.v1.StopTrackingClientConnectionsCommand.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.StartSynchronizationCommand), global::VALRAVIA.RIS.Protocol.v1.StartSynchronizationCommand.Parser, new[]{ "MasterServerIdentifier", "Checkpoint" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.HoldOffSynchronizationCommand), global::VALRAVIA.RIS.Protocol.v1.HoldOffSynchronizationCommand.Parser, new[]{ "HoldOffInSeconds" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.SynchronizationAvailableEvent), global::VALRAVIA.RIS.Protocol.v1.SynchronizationAvailableEvent.Parser, new[]{ "CommitId", "BucketId", "StreamId", "Events" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.PingQuery), global::VALRAVIA.RIS.Protocol.v1.PingQuery.Parser, new[]{ "Type", "Message" }, null, new[]{ typeof(global::VALRAVIA.RIS.Protocol.v1.PingQuery.Types.PingType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::VALRAVIA.RIS.Protocol.v1.ServerInformationQuery), global::VALRAVIA.RIS.Protocol.v1.ServerInformationQuery.Parser, null, null, null, null)
          }));
    }
    #endregion

  }
}
#endregion Designer generated code
