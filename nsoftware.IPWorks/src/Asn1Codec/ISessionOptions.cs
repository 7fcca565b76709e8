/*
 * Declares getter and setter pairs for session settings, including a Certificate2 state.
 */
namespace Asn1Codec {
internal interface ISessionOptions {
void SetUserName(string value);
string GetUserName();
void SetPort(int value);
int GetPort();
void SetTimeout(int value);
int GetTimeout();
void SetBufferSize(int value);
int GetBufferSize();
void SetEnabled(bool value);
bool IsEnabled();
/// <summary>
/// Connected and secure status have getters only.
/// </summary>
bool IsConnected();
bool IsSecure();
void SetState(Certificate2 value);
Certificate2 GetState();
} // interface
} // namespace
