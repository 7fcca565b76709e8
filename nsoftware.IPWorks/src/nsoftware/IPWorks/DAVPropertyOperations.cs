/*
 * Three property operations; opNone is 0, the default value.
 */
namespace nsoftware.IPWorks {
public enum DAVPropertyOperations {
  opNone
, opSet
, opDelete
}
}
