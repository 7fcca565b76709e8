/*
 * Numbered from 1 like DNSRecordTypes, but adds qtCERT at 37 and qtRevLookup at 100.
 */
namespace nsoftware.IPWorks {
public enum DnsQueryTypes {
  qtAddress = 1
, qtNS
, qtMD
, qtMF
, qtCName
, qtSOA
, qtMailBox
, qtMailGroup
, qtMR
, qtNULL
, qtWKS
, qtPointer
, qtHostInfo
, qtMailInfo
, qtMX
, qtText
, qtRP
, qtAFSDB
, qtX25
, qtISDN
, qtRT
, qtAAAA = 28
, qtSRV = 33
, qtNAPTR = 35
, qtCERT = 37
, qtRevLookup = 100
}
}
