/*
 * Declares the administrative contract for a server. It covers users, roles and administrator
 * status, data sets and their JSON schemas, and queries for logs, event logs, performance counters
 * and connected clients. It also covers downloading log files, tracking client connections and
 * requesting a restart. Almost every operation has a blocking and a Task-returning form, and all
 * but CancelAsyncFileDownload take a millisecondsTimeout defaulting to 15000.
 */
using System;
using System.Threading.Tasks;
using VALRAVIA.RIS.Sdk.Events;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Types;

namespace VALRAVIA.RIS.Sdk
{
    public interface IManagement
    {
        /// <summary>
        /// Download progress is reported through this event, because the log-file download methods
        /// themselves return no value.
        /// </summary>
        event EventHandler<DownloadProgressedEventArgs> DownloadProgressed;

        /// <summary>
        /// Users are addressed by a caller-supplied identifier separate from the username;
        /// ModifyUser changes only the username, and passwords change only through ChangePassword.
        /// </summary>
        void CreateUser(string identifier, string username, string password, int millisecondsTimeout = 15000);

        Task CreateUserAsync(string identifier, string username, string password, int millisecondsTimeout = 15000);

        void ModifyUser(string identifier, string username, int millisecondsTimeout = 15000);

        Task ModifyUserAsync(string identifier, string username, int millisecondsTimeout = 15000);

        void DeleteUser(string identifier, int millisecondsTimeout = 15000);

        Task DeleteUserAsync(string identifier, int millisecondsTimeout = 15000);

        void ChangePassword(string userIdentifier, string password, int millisecondsTimeout = 15000);

        Task ChangePasswordAsync(string userIdentifier, string password, int millisecondsTimeout = 15000);

        /// <summary>
        /// Assignment and revocation take arrays, so several roles can be granted to or removed
        /// from one user in a single call.
        /// </summary>
        void AssignRolesToUser(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = 15000);

        Task AssignRolesToUserAsync(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = 15000);

        void RevokeRolesFromUser(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = 15000);

        Task RevokeRolesFromUserAsync(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = 15000);

        User[] GetUsers(int millisecondsTimeout = 15000);

        Task<User[]> GetUsersAsync(int millisecondsTimeout = 15000);

        /// <summary>
        /// permissionAssignments defaults to null for both creating and modifying a role, so a role
        /// can be created or renamed without passing permissions.
        /// </summary>
        void CreateRole(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = 15000);

        Task CreateRoleAsync(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = 15000);

        void ModifyRole(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = 15000);

        Task ModifyRoleAsync(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = 15000);

        void DeleteRole(string identifier, int millisecondsTimeout = 15000);

        Task DeleteRoleAsync(string identifier, int millisecondsTimeout = 15000);

        Role[] GetRoles(int millisecondsTimeout = 15000);

        Task<Role[]> GetRolesAsync(int millisecondsTimeout = 15000);

        /// <summary>
        /// Administrator status is changed separately from role assignment and is addressed by user
        /// identifier.
        /// </summary>
        void PromoteToAdministrator(string userIdentifier, int millisecondsTimeout = 15000);

        Task PromoteToAdministratorAsync(string userIdentifier, int millisecondsTimeout = 15000);

        void DemoteToNormalUser(string userIdentifier, int millisecondsTimeout = 15000);

        Task DemoteToNormalUserAsync(string userIdentifier, int millisecondsTimeout = 15000);

        /// <summary>
        /// CreateUser and CreateRole take the identifier as an argument; CreateDataSet takes none
        /// and returns a string instead. The other data set members address a data set by
        /// identifier.
        /// </summary>
        string CreateDataSet(string code, string name, string description, int millisecondsTimeout = 15000);

        Task<string> CreateDataSetAsync(string code, string name, string description, int millisecondsTimeout = 15000);

        void ModifyDataSet(string identifier, string code, string name, string description, int millisecondsTimeout = 15000);

        Task ModifyDataSetAsync(string identifier, string code, string name, string description, int millisecondsTimeout = 15000);

        void DeleteDataSet(string identifier, int millisecondsTimeout = 15000);

        Task DeleteDataSetAsync(string identifier, int millisecondsTimeout = 15000);

        DataSet[] GetDataSets(int millisecondsTimeout = 15000);

        Task<DataSet[]> GetDataSetsAsync(int millisecondsTimeout = 15000);

        LogInformation[] QueryLogInformation(int millisecondsTimeout = 15000);

        Task<LogInformation[]> QueryLogInformationAsync(int millisecondsTimeout = 15000);

        /// <summary>
        /// Schemas are registered per data set and per type. The generic form names the type
        /// through T and the other through a Type argument; in both, the schema itself is passed as
        /// a JSON string.
        /// </summary>
        void RegisterSchema<T>(string datasetIdentifier, string jsonSchema, int millisecondsTimeout = 15000);

        void RegisterSchema(string datasetIdentifier, Type type, string jsonSchema, int millisecondsTimeout = 15000);

        Task RegisterSchemaAsync<T>(string datasetIdentifier, string jsonSchema, int millisecondsTimeout = 15000);

        Task RegisterSchemaAsync(string datasetIdentifier, Type type, string jsonSchema, int millisecondsTimeout = 15000);

        /// <summary>
        /// Takes a remote filename and a localFileName. The CancelAsyncFileDownload method below is
        /// the only member with neither an async twin nor a timeout.
        /// </summary>
        void DownloadLogFile(string filename, string localFileName, int millisecondsTimeout = 15000);

        Task DownloadLogFileAsync(string filename, string localFileName, int millisecondsTimeout = 15000);

        void CancelAsyncFileDownload();

        ConnectionInformation[] GetConnectedClients(int millisecondsTimeout = 15000);

        Task<ConnectionInformation[]> GetConnectedClientsAsync(int millisecondsTimeout = 15000);

        /// <summary>
        /// The callback receives EventSubscriptionCallbackArgs&lt;T&gt;; the stop methods take no
        /// callback or subscription handle, only a timeout.
        /// </summary>
        void TrackClientConnections<T>(Action<EventSubscriptionCallbackArgs<T>> callback, int millisecondsTimeout = 15000);

        Task TrackClientConnectionsAsync<T>(Action<EventSubscriptionCallbackArgs<T>> callback, int millisecondsTimeout = 15000);

        void StopTrackingClientConnections(int millisecondsTimeout = 15000);

        Task StopTrackingClientConnectionsAsync(int millisecondsTimeout = 15000);

        PerformanceCounterInformation GetPerformanceCounters(int millisecondsTimeout = 15000);

        Task<PerformanceCounterInformation> GetPerformanceCountersAsync(int millisecondsTimeout = 15000);

        /// <summary>
        /// Ping has only a blocking form and returns no value.
        /// </summary>
        void Ping(int millisecondsTimeout = 15000);

        /// <summary>
        /// Takes a single DateTime as the starting point of the query.
        /// </summary>
        EventLog[] GetEventLogsFromDateTime(DateTime dateTime, int millisecondsTimeout = 15000);

        Task<EventLog[]> GetEventLogsFromDateTimeAsync(DateTime dateTime, int millisecondsTimeout = 15000);

        void RequestServerRestart(int millisecondsTimeout = 15000);

        Task RequestServerRestartAsync(int millisecondsTimeout = 15000);
    }
}
