/*
 * Three message sections a record can come from, valued 0 to 2.
 */
namespace nsoftware.IPWorks {
public enum DnsRecordSources {
  rsAnswerSection
, rsNameServerSection
, rsAdditionalRecordsSection
}
}
