/*
 * Record types start at 1, so rtRT is 21; later members skip ahead to 28, 33 and 35.
 */
namespace nsoftware.IPWorks {
public enum DNSRecordTypes {
  rtAddress = 1
, rtNS
, rtMD
, rtMF
, rtCName
, rtSOA
, rtMailBox
, rtMailGroup
, rtMR
, rtNULL
, rtWKS
, rtPointer
, rtHostInfo
, rtMailInfo
, rtMX
, rtText
, rtRP
, rtAFSDB
, rtX25
, rtISDN
, rtRT
, rtAAAA = 28
, rtSRV = 33
, rtNAPTR = 35
}
}
