/*
 * Priorities rise with value: Low is 0, Normal 1, High 2 and Urgent 3.
 */
namespace nsoftware.IPWorks {
public enum SmppMessagePriorities {
  smppMessagePriorityLow
, smppMessagePriorityNormal
, smppMessagePriorityHigh
, smppMessagePriorityUrgent
}
}
