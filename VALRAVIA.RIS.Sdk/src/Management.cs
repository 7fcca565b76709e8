/*
 * Turns administrative calls into protobuf messages and carries them over RisConnection. SendMsg
 * hands back a message id, the logger records it, and ResponseService is then waited on for the
 * reply with that id. Query replies are decoded from their DataJson text by a per-result
 * deserializer, while most command replies are only awaited. Log-file downloads run a
 * block-by-block loop that shares one DownloadContext with CancelAsyncFileDownload. Connection
 * tracking stores three subscriptions that the stop methods later remove.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Protocol.v1;
using VALRAVIA.RIS.Sdk.Events;
using VALRAVIA.RIS.Sdk.ResponseHandling;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Types;
using VALRAVIA.RIS.Sdk.Types.ProtocolHelpers;
using ConnectionTracking = VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking;
using AssignRolesToUserCommand = VALRAVIA.RIS.Protocol.v1.AssignRolesToUserCommand;
using ModifyUserCommand = VALRAVIA.RIS.Protocol.v1.ModifyUserCommand;
using Role = VALRAVIA.RIS.Sdk.Types.Role;
using RevokeRolesFromUserCommand = VALRAVIA.RIS.Protocol.v1.RevokeRolesFromUserCommand;
using User = VALRAVIA.RIS.Sdk.Types.User;

namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// Maps each administrative operation to one protobuf command or query. Each operation is sent,
    /// logged under its message id, and awaited for a typed response, with paired synchronous and
    /// asynchronous forms.
    /// </summary>
    internal class Management : IManagement
    {
        /// <summary>
        /// Gets one Info line per logged operation, prefixed with the bracketed message id so each
        /// log line can be matched to its server reply.
        /// </summary>
        private readonly Logging.ILogger              _Logger;
        /// <summary>
        /// Matches replies to requests by message id; both the blocking and the task-returning
        /// waits are used, and the type argument names the reply message expected.
        /// </summary>
        private readonly ResponseService              _ResponseService;
        /// <summary>
        /// SendMsg returns the message id that every wait and log line in this class is keyed on.
        /// </summary>
        private readonly RisConnection                _RisConnection;
        /// <summary>
        /// Only the connection-tracking methods use this, to add and remove the three event
        /// subscriptions.
        /// </summary>
        private readonly SubscriptionManager          _SubscriptionManager;
        /// <summary>
        /// Set by TrackClientConnections and reset to null by StopTrackingClientConnections; the
        /// two fields below follow the same lifecycle.
        /// </summary>
        private          IEventSubscription           _ClientConnectedEventSubscription;
        private          IEventSubscription           _ClientDisconnectedEventSubscription;
        private          IEventSubscription           _ClientLoggedInEventSubscription;
        /// <summary>
        /// Created once with this object and shared by both download methods and
        /// CancelAsyncFileDownload, so all of them read and write the same flag.
        /// </summary>
        private readonly DownloadContext              _DownloadContext          = new DownloadContext();
        /// <summary>
        /// Default wait for each server response: 15000 ms, or 15 seconds. The log file size lookup
        /// always uses it, whatever timeout the caller passes.
        /// </summary>
        private const    int                          DefaultTimeoutMs          = 15000;

        /// <summary>
        /// Only stores the collaborators, with no checks and no network traffic; a null argument
        /// shows up later as an exception at its first use.
        /// </summary>
        public Management(RisConnection risConnection, ResponseService responseService, SubscriptionManager subscriptionManager, Logging.ILogger logger)
        {
            _RisConnection       = risConnection;
            _ResponseService     = responseService;
            _SubscriptionManager = subscriptionManager;
            _Logger              = logger;
        }

        #region IManagement.Users
        /// <summary>
        /// Blocks until the CommandResponse arrives or the timeout runs out; the reply body is
        /// thrown away, so a normal return is the only sign of success.
        /// </summary>
        public void CreateUser(string identifier, string username, string password, int millisecondsTimeout = DefaultTimeoutMs)
        {
            // Google.Protobuf string fields reject null, so a null identifier, username or
            // password throws while the message is built, before anything is sent. The password
            // travels only in the message; the log text names just the username.
            var createUserCommand = new CreateUserCommand
            {
                Identifier = identifier,
                Name       = username,
                Password   = password
            };
            LogAndSend<CommandResponse>($"Creating user {username}.", createUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Not marked async, so the command is built, sent and logged before this returns; awaiting
        /// the task only waits for the reply.
        /// </summary>
        public Task CreateUserAsync(string identifier, string username, string password, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var createUserCommand = new CreateUserCommand
            {
                Identifier = identifier,
                Name       = username,
                Password   = password
            };
            return LogAndSendAsync<CommandResponse>($"Creating user {username}.", createUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Sends only the identifier and the new name; passwords are changed through ChangePassword
        /// instead.
        /// </summary>
        public void ModifyUser(string identifier, string username, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var modifyUserCommand = new ModifyUserCommand
            {
                Identifier = identifier,
                Name       = username
            };
            // String concatenation turns a null part into an empty string, but the message build
            // above has already thrown in that case.
            LogAndSend<CommandResponse>("Modifying user identified by " + identifier + ", with new username: " + username + ".", modifyUserCommand, millisecondsTimeout);
        }

        public Task ModifyUserAsync(string identifier, string username, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var modifyUserCommand = new ModifyUserCommand
            {
                Identifier = identifier,
                Name       = username
            };
            return LogAndSendAsync<CommandResponse>("Modifying user identified by " + identifier + ", with new username: " + username + ".", modifyUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// The user is addressed by identifier rather than by name, and the reply is not inspected.
        /// </summary>
        public void DeleteUser(string identifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var deleteUserCommand = new DeleteUserCommand { Identifier = identifier };
            LogAndSend<CommandResponse>($"Deleting user with identifier: {identifier}.", deleteUserCommand, millisecondsTimeout);
        }

        public Task DeleteUserAsync(string identifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var deleteUserCommand = new DeleteUserCommand { Identifier = identifier };
            return LogAndSendAsync<CommandResponse>($"Deleting user with identifier: {identifier}.", deleteUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Only the identifier reaches the log, so the new password never appears in log output.
        /// </summary>
        public void ChangePassword(string userIdentifier, string password, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var changePasswordCommand = new ChangePasswordCommand
            {
                UserIdentifier = userIdentifier,
                Password       = password
            };
            LogAndSend<CommandResponse>("Modifying password of user identified by " + userIdentifier + ".", changePasswordCommand, millisecondsTimeout);
        }

        public Task ChangePasswordAsync(string userIdentifier, string password, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var changePasswordCommand = new ChangePasswordCommand
            {
                UserIdentifier = userIdentifier,
                Password       = password
            };
            return LogAndSendAsync<CommandResponse>("Modifying password of user identified by " + userIdentifier + ".", changePasswordCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Copies the role identifiers into the repeated field in array order; an empty array sends
        /// a command with no roles in it.
        /// </summary>
        public void AssignRolesToUser(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var assignRolesToUserCommand = new AssignRolesToUserCommand
            {
                UserIdentifier = userIdentifier,
            };
            assignRolesToUserCommand.RoleIdentifiers.AddRange(roleIdentifiers);
            // Interpolating the array logs its type name, not the role identifiers. AddRange above
            // throws if roleIdentifiers is null.
            LogAndSend<CommandResponse>($"Assigning roles to user identified by {userIdentifier}, roles: {roleIdentifiers}", assignRolesToUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// This method is not async, so a null roleIdentifiers throws from the call itself instead
        /// of faulting the returned task.
        /// </summary>
        public Task AssignRolesToUserAsync(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var assignRolesToUserCommand = new AssignRolesToUserCommand
            {
                UserIdentifier = userIdentifier,
            };
            assignRolesToUserCommand.RoleIdentifiers.AddRange(roleIdentifiers);
            return LogAndSendAsync<CommandResponse>($"Assigning roles to user identified by {userIdentifier}, roles: {roleIdentifiers}", assignRolesToUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Mirrors AssignRolesToUser with the revoke command; the array handling and logging are
        /// the same.
        /// </summary>
        public void RevokeRolesFromUser(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var revokeRolesFromUserCommand = new RevokeRolesFromUserCommand
            {
                UserIdentifier = userIdentifier,
            };
            revokeRolesFromUserCommand.RoleIdentifiers.AddRange(roleIdentifiers);
            LogAndSend<CommandResponse>($"Revoking roles from user identified by {userIdentifier}, roles: {roleIdentifiers}", revokeRolesFromUserCommand, millisecondsTimeout);
        }

        public Task RevokeRolesFromUserAsync(string userIdentifier, string[] roleIdentifiers, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var revokeRolesFromUserCommand = new RevokeRolesFromUserCommand
            {
                UserIdentifier = userIdentifier,
            };
            revokeRolesFromUserCommand.RoleIdentifiers.AddRange(roleIdentifiers);
            return LogAndSendAsync<CommandResponse>($"Revoking roles from user identified by {userIdentifier}, roles: {roleIdentifiers}", revokeRolesFromUserCommand, millisecondsTimeout);
        }

        /// <summary>
        /// The type argument QueryResponse tells ResponseService which reply type to wait for; the
        /// command replies used elsewhere carry no result rows.
        /// </summary>
        public User[] GetUsers(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new UsersQuery();
            var response = LogAndSend<QueryResponse>("Querying all users.", command, millisecondsTimeout);
            // The query reply carries its payload as JSON in DataJson, and the shown deserializer
            // turns it into SDK types.
            return UsersJsonDeserializer.Deserialize(response.DataJson);
        }

        /// <summary>
        /// ConfigureAwait(false) lets the deserialization run on a thread-pool continuation instead
        /// of going back to the caller's synchronization context.
        /// </summary>
        public async Task<User[]> GetUsersAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new UsersQuery();
            var response = await LogAndSendAsync<QueryResponse>("Querying all users.", command, millisecondsTimeout).ConfigureAwait(false);
            return UsersJsonDeserializer.Deserialize(response.DataJson);
        }
        #endregion

        #region IManagement.Roles
        /// <summary>
        /// The role and its permissions go out in one message, so no second call is needed to grant
        /// them.
        /// </summary>
        public void CreateRole(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var createRoleCommand = new CreateRoleCommand
            {
                Identifier  = identifier,
                Name        = name,
                Permissions = new Protocol.v1.PermissionAssignments()
            };
            // With null assignments the role is still sent with an empty permissions message,
            // never without one.
            if (permissionAssignments != null)
            {
                // Each SDK assignment is converted by
                // PermissionAssignmentProtocolHelper.ToProtocol, and general and dataset
                // permissions stay in separate repeated fields. Select throws
                // ArgumentNullException if either source collection is null.
                createRoleCommand.Permissions.Permissions.AddRange(permissionAssignments.Permissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
                createRoleCommand.Permissions.DataSetPermissions.AddRange(permissionAssignments.DataSetPermissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
            }
            LogAndSend<CommandResponse>("Creating role " + name + ".", createRoleCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Builds the same message as CreateRole; a conversion failure throws synchronously before
        /// any task exists, because the method is not async.
        /// </summary>
        public Task CreateRoleAsync(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var createRoleCommand = new CreateRoleCommand
            {
                Identifier  = identifier,
                Name        = name,
                Permissions = new Protocol.v1.PermissionAssignments()
            };
            if (permissionAssignments != null)
            {
                createRoleCommand.Permissions.Permissions.AddRange(permissionAssignments.Permissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
                createRoleCommand.Permissions.DataSetPermissions.AddRange(permissionAssignments.DataSetPermissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
            }
            return LogAndSendAsync<CommandResponse>("Creating role " + name + ".", createRoleCommand, millisecondsTimeout);
        }

        /// <summary>
        /// The command carries the complete lists built here; this method has no way to add or
        /// remove a single permission on its own.
        /// </summary>
        public void ModifyRole(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var modifyRoleCommand = new ModifyRoleCommand
            {
                Identifier  = identifier,
                Name        = name,
                Permissions = new Protocol.v1.PermissionAssignments()
            };
            if (permissionAssignments != null)
            {
                // The null-conditional here has no effect, because Permissions was just assigned
                // and its repeated fields are created with the message. Like CreateRole, passing
                // null sends empty permission lists.
                modifyRoleCommand.Permissions.Permissions?.AddRange(permissionAssignments.Permissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
                modifyRoleCommand.Permissions.DataSetPermissions?.AddRange(permissionAssignments.DataSetPermissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
            }
            LogAndSend<CommandResponse>("Modifying role " + name + ".", modifyRoleCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Same message shape as ModifyRole; the send and log happen before the task is returned.
        /// </summary>
        public Task ModifyRoleAsync(string identifier, string name, PermissionAssignments permissionAssignments = null, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var modifyRoleCommand = new ModifyRoleCommand
            {
                Identifier  = identifier,
                Name        = name,
                Permissions = new Protocol.v1.PermissionAssignments()
            };
            if (permissionAssignments != null)
            {
                modifyRoleCommand.Permissions.Permissions?.AddRange(permissionAssignments.Permissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
                modifyRoleCommand.Permissions.DataSetPermissions?.AddRange(permissionAssignments.DataSetPermissions.Select(PermissionAssignmentProtocolHelper.ToProtocol));
            }
            return LogAndSendAsync<CommandResponse>("Modifying role " + name + ".", modifyRoleCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Logs the identifier, since this call is given no role name.
        /// </summary>
        public void DeleteRole(string identifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var deleteRoleCommand = new DeleteRoleCommand
            {
                Identifier = identifier
            };
            LogAndSend<CommandResponse>("Deleting role " + identifier + ".", deleteRoleCommand, millisecondsTimeout);
        }

        public Task DeleteRoleAsync(string identifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var deleteRoleCommand = new DeleteRoleCommand
            {
                Identifier = identifier
            };
            return LogAndSendAsync<CommandResponse>("Deleting role " + identifier + ".", deleteRoleCommand, millisecondsTimeout);
        }

        /// <summary>
        /// AllRolesQuery has no filter fields, so the whole role list is requested and decoded by
        /// RolesJsonDeserializer.
        /// </summary>
        public Role[] GetRoles(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllRolesQuery();
            var response = LogAndSend<QueryResponse>("Querying all roles.", command, millisecondsTimeout);
            return RolesJsonDeserializer.Deserialize(response.DataJson);
        }

        public async Task<Role[]> GetRolesAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllRolesQuery();
            var response = await LogAndSendAsync<QueryResponse>("Querying all roles.", command, millisecondsTimeout).ConfigureAwait(false);
            return RolesJsonDeserializer.Deserialize(response.DataJson);
        }
        #endregion

        #region IManagement.Administrators
        /// <summary>
        /// Administrator status is switched by its own commands, separate from the role commands
        /// above; the user is addressed by identifier.
        /// </summary>
        public void PromoteToAdministrator(string userIdentifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var promoteToAdministratorCommand = new PromoteToAdministratorCommand
            {
                UserIdentifier = userIdentifier
            };

            LogAndSend<CommandResponse>("Promoting user [" + userIdentifier + "] to be an administrator.", promoteToAdministratorCommand, millisecondsTimeout);
        }

        public Task PromoteToAdministratorAsync(string userIdentifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var promoteToAdministratorCommand = new PromoteToAdministratorCommand
            {
                UserIdentifier = userIdentifier
            };

            return LogAndSendAsync<CommandResponse>("Promoting user [" + userIdentifier + "] to be an administrator.", promoteToAdministratorCommand, millisecondsTimeout);
        }

        /// <summary>
        /// Counterpart of PromoteToAdministrator; the reply is awaited but not inspected.
        /// </summary>
        public void DemoteToNormalUser(string userIdentifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var demoteToNormalUserCommand = new DemoteToNormalUserCommand
            {
                UserIdentifier = userIdentifier
            };

            LogAndSend<CommandResponse>("Demoting user [" + userIdentifier + "] from an administrator to a normal user.", demoteToNormalUserCommand, millisecondsTimeout);
        }

        public Task DemoteToNormalUserAsync(string userIdentifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var demoteToNormalUserCommand = new DemoteToNormalUserCommand
            {
                UserIdentifier = userIdentifier
            };

            return LogAndSendAsync<CommandResponse>("Demoting user [" + userIdentifier + "] from an administrator to a normal user.", demoteToNormalUserCommand, millisecondsTimeout);
        }
        #endregion

        #region IManagement.DataSets
        /// <summary>
        /// Returns the identifier the server assigned, read from the CommandResponse's DataJson;
        /// unlike the other commands here, the reply body is used.
        /// </summary>
        public string CreateDataSet(string code, string name, string description, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var succeeded = false;
            var datasetId = string.Empty;
            // Retries until the server accepts the create; only a server error saying the dataset
            // already exists is swallowed and retried, any other error propagates. The server
            // reply is the only source of the identifier, so the loop ends once a reply is
            // deserialized.
            while (!succeeded)
            {
                // A fresh command object is built on each pass rather than reused across retries;
                // the field values are the same every time.
                var createDataSetCommand = new CreateDataSetCommand
                {
                    Code        = code,
                    Name        = name,
                    Description = description
                };
                // The filter needs both substrings in the exception message. Any other
                // RaceInformationServerException, and any other exception type, leaves the method
                // at once.
                try
                {
                    // On every pass datasetId is still empty here, because it is assigned only
                    // after a successful send, so the bracketed identifier in this log line is
                    // always blank.
                    var response = LogAndSend<CommandResponse>("Creating dataset [" + datasetId + "]: Code=" + code + ", Name=" + name + ", Description=" + description, createDataSetCommand, millisecondsTimeout);
                    // succeeded is set only after the identifier is decoded, so a decode failure
                    // leaves through its exception rather than starting another pass.
                    datasetId = CreateDataSetJsonDeserializer.Deserialize(response.DataJson);
                    succeeded = true;
                }
                catch (ErrorHandling.RaceInformationServerException ex) when (ex.Message.Contains("DataSet identified by") && ex.Message.Contains("already exists."))
                {
                }
            }

            return datasetId;
        }

        /// <summary>
        /// Each retry awaits a new send inside the async state machine, so the returned task
        /// completes only with the final identifier or with the exception that escaped.
        /// </summary>
        public async Task<string> CreateDataSetAsync(string code, string name, string description, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var succeeded = false;
            var datasetId = string.Empty;
            // Same retry rule as the synchronous version: only the "already exists" server error
            // loops, everything else escapes to the caller.
            while (!succeeded)
            {
                var createDataSetCommand = new CreateDataSetCommand
                {
                    Code        = code,
                    Name        = name,
                    Description = description
                };
                try
                {
                    var response = await LogAndSendAsync<CommandResponse>("Creating dataset [" + datasetId + "]: Code=" + code + ", Name=" + name + ", Description=" + description, createDataSetCommand, millisecondsTimeout).ConfigureAwait(false);
                    datasetId = CreateDataSetJsonDeserializer.Deserialize(response.DataJson);
                    succeeded = true;
                }
                catch (ErrorHandling.RaceInformationServerException ex) when (ex.Message.Contains("DataSet identified by") && ex.Message.Contains("already exists."))
                {
                }
            }

            return datasetId;
        }

        /// <summary>
        /// All four fields are set on every call, so the caller must pass current values for fields
        /// it does not mean to change, and none of them may be null.
        /// </summary>
        public void ModifyDataSet(string identifier, string code, string name, string description, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var modifyDataSetCommand = new ModifyDataSetCommand
            {
                Identifier  = identifier,
                Code        = code,
                Name        = name,
                Description = description
            };
            // Sends and waits without LogAndSend, but in the same order: send first, so the log
            // line can carry the message id.
            var messageId = _RisConnection.SendMsg(modifyDataSetCommand);
            _Logger.Info($"[{messageId}]: Modifying dataset [" + identifier + "]: Code=" + code + ", Name=" + name + ", Description=" + description);
            // The reply is discarded; only its arrival within millisecondsTimeout matters.
            _ResponseService.WaitForResponse<CommandResponse>(messageId, millisecondsTimeout);
        }

        /// <summary>
        /// The send and log run before the task is returned, as in LogAndSendAsync.
        /// </summary>
        public Task ModifyDataSetAsync(string identifier, string code, string name, string description, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var modifyDataSetCommand = new ModifyDataSetCommand
            {
                Identifier  = identifier,
                Code        = code,
                Name        = name,
                Description = description
            };
            var messageId = _RisConnection.SendMsg(modifyDataSetCommand);
            _Logger.Info($"[{messageId}]: Modifying dataset [" + identifier + "]: Code=" + code + ", Name=" + name + ", Description=" + description);
            return _ResponseService.WaitForResponseAsync<CommandResponse>(messageId, millisecondsTimeout);
        }

        /// <summary>
        /// Same inline send, log and wait as ModifyDataSet, with only the identifier on the
        /// command.
        /// </summary>
        public void DeleteDataSet(string identifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var deleteDataSetCommand = new DeleteDataSetCommand { Identifier = identifier };
            var messageId            = _RisConnection.SendMsg(deleteDataSetCommand);
            _Logger.Info($"[{messageId}]: Deleting dataset [" + identifier + "].");
            _ResponseService.WaitForResponse<CommandResponse>(messageId, millisecondsTimeout);
        }

        public Task DeleteDataSetAsync(string identifier, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var deleteDataSetCommand = new DeleteDataSetCommand { Identifier = identifier };
            var messageId            = _RisConnection.SendMsg(deleteDataSetCommand);
            _Logger.Info($"[{messageId}]: Deleting dataset [" + identifier + "].");
            return _ResponseService.WaitForResponseAsync<CommandResponse>(messageId, millisecondsTimeout);
        }

        /// <summary>
        /// No filter is sent, so the full list comes back and DataSetsJsonDeserializer turns it
        /// into SDK DataSet objects.
        /// </summary>
        public DataSet[] GetDataSets(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllDataSetsQuery();
            var response = LogAndSend<QueryResponse>("Querying all datasets.", command, millisecondsTimeout);
            return DataSetsJsonDeserializer.Deserialize(response.DataJson);
        }

        public async Task<DataSet[]> GetDataSetsAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command  = new AllDataSetsQuery();
            var response = await LogAndSendAsync<QueryResponse>("Querying all datasets.", command, millisecondsTimeout).ConfigureAwait(false);
            return DataSetsJsonDeserializer.Deserialize(response.DataJson);
        }
        #endregion

        #region IManagement.LogFiles
        /// <summary>
        /// Both download methods also call this to look up the file size, always with
        /// DefaultTimeoutMs.
        /// </summary>
        public LogInformation[] QueryLogInformation(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllLogInformationQuery();
            var response = LogAndSend<QueryResponse>("Querying log information.", command, millisecondsTimeout);
            return LogInformationDeserializer.Deserialize(response.DataJson);
        }

        public async Task<LogInformation[]> QueryLogInformationAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllLogInformationQuery();
            // This await has no ConfigureAwait(false), so decoding resumes on the caller's
            // captured context when there is one.
            var response = await LogAndSendAsync<QueryResponse>("Querying log information.", command, millisecondsTimeout);
            return LogInformationDeserializer.Deserialize(response.DataJson);
        }
        #endregion

        #region IManagement.Schemas

        /// <summary>
        /// The generic form only supplies typeof(T); T has no constraint and is never instantiated.
        /// </summary>
        public void RegisterSchema<T>(string datasetIdentifier, string jsonSchema, int millisecondsTimeout = DefaultTimeoutMs)
        {
            RegisterSchema(datasetIdentifier, typeof(T), jsonSchema, millisecondsTimeout);
        }

        /// <summary>
        /// Only the short type name is sent, so types with the same name in different namespaces
        /// register under the same schema key.
        /// </summary>
        public void RegisterSchema(string datasetIdentifier, Type type, string jsonSchema, int millisecondsTimeout = DefaultTimeoutMs)
        {
            // type.Name keeps the generic arity suffix, so registering List<int> sends "List`1". A
            // null type throws here, when Name is read.
            var registerJsonSchemaCommand = new RegisterJsonSchemaCommand
            {
                DataSetIdentifier = datasetIdentifier,
                CustomObjectType  = type.Name,
                JsonSchema        = jsonSchema
            };
            // The log line names only the dataset, not the type whose schema is registered.
            LogAndSend<CommandResponse>("registering schema on dataset " + datasetIdentifier + ".", registerJsonSchemaCommand, millisecondsTimeout);
        }

        public Task RegisterSchemaAsync<T>(string datasetIdentifier, string jsonSchema, int millisecondsTimeout = DefaultTimeoutMs)
        {
            return RegisterSchemaAsync(datasetIdentifier, typeof(T), jsonSchema, millisecondsTimeout);
        }

        /// <summary>
        /// Builds the same message as the synchronous RegisterSchema; a null type throws from the
        /// call rather than through the task.
        /// </summary>
        public Task RegisterSchemaAsync(string datasetIdentifier, Type type, string jsonSchema, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var registerJsonSchemaCommand = new RegisterJsonSchemaCommand
            {
                DataSetIdentifier = datasetIdentifier,
                CustomObjectType  = type.Name,
                JsonSchema        = jsonSchema
            };
            return LogAndSendAsync<CommandResponse>("registering schema on dataset " + datasetIdentifier + ".", registerJsonSchemaCommand, millisecondsTimeout);
        }
        #endregion

        /// <summary>
        /// Handlers run inline on the downloading thread or the async continuation, before each
        /// block is written and once more with 100. A slow handler therefore slows the download.
        /// </summary>
        public event EventHandler<DownloadProgressedEventArgs> DownloadProgressed;

        /// <summary>
        /// Blocks until the last block is written; millisecondsTimeout applies to each block
        /// request separately, not to the whole download.
        /// </summary>
        public void DownloadLogFile(string filename, string localFileName, int millisecondsTimeout = DefaultTimeoutMs)
        {
            // Resets the shared download context, so a cancel requested before this call does not
            // stop this download. The context is a single field, so concurrent downloads on one
            // instance share one cancellation flag.
            _DownloadContext.StartDownload();
            // File size comes from a separate log information query, always with the default
            // timeout rather than the caller's. The match ignores case; SingleOrDefault throws if
            // two entries match and yields null if none does, in which case progress stays at 0
            // until the final 100.
            var info     = QueryLogInformation(DefaultTimeoutMs).SingleOrDefault(x => x.Filename.ToLower() == filename.ToLower());
            var fileSize = info?.FileSize == null ? null : (int?) info.FileSize;

            // FileMode.Create truncates an existing local file. After a cancel or an exception,
            // the partial file is left on disk.
            var fileStream = new FileStream(localFileName, FileMode.Create);
            // blockNumber starts at zero and goes up by one per received block, so the n-th
            // request asks for block n.
            try
            {
                var blockNumber = 0;
                byte[] buffer;
                do
                {
                    // The remote filename is sent exactly as the caller gave it, not with the
                    // casing of the matched info entry.
                    var command = new DownloadLogFileQuery { Filename=filename, BlockNumber = blockNumber };
                    var response = LogAndSend<QueryResponse>("Querying log information.", command, millisecondsTimeout);
                    // The block's bytes arrive inside the JSON reply, and LogfileDeserializer
                    // decodes them into the buffer.
                    buffer   = LogfileDeserializer.Deserialize(response.DataJson);
                    // Progress is measured before the current block is written, so each report
                    // lags one block behind. Example: a 3 MiB file reports 0, 33 and 66 for its
                    // three blocks, then 100 after the loop.
                    var progress = fileSize == null ? 0 : ((double)fileStream.Length / fileSize.Value) * 100;
                    // The (int) cast truncates, so a progress of 66.7 is reported as 66.
                    DownloadProgressed?.Invoke(this, new DownloadProgressedEventArgs(filename, (int)progress));
                    fileStream.Write(buffer, 0, buffer.Length);
                    // Flushing after every block keeps the partial local file up to date, at the
                    // cost of one flush per block.
                    fileStream.Flush();
                    // A full block of 1024 * 1024 = 1048576 bytes keeps the loop going, and
                    // anything shorter ends it. A file of exactly 2 MiB gives two full blocks, so
                    // block 2 is still requested, and its shorter reply stops the loop.
                    blockNumber++;
                } while (buffer.Length == 1024 * 1024 && !_DownloadContext.IsCancellationRequested);


                fileStream.Flush();
                // The file is closed before the final event, so a handler that opens the local
                // file at 100 finds all its bytes written.
                fileStream.Close();
                // The 100 report is raised after a cancelled download too, because the loop exit
                // does not tell completion from cancellation.
                DownloadProgressed?.Invoke(this, new DownloadProgressedEventArgs(filename, 100));
            }
            finally
            {
                // On the success path Close has already released the stream and this has no
                // further effect; after an exception, this is what releases the file handle.
                fileStream?.Dispose();
                // Marks the download as ended, so the next one may start.
                _DownloadContext.CancelDownload();
            }
        }

        /// <summary>
        /// As in the synchronous download, millisecondsTimeout applies to each block, and blocks
        /// are fetched strictly one after another.
        /// </summary>
        public async Task DownloadLogFileAsync(string filename, string localFileName, int millisecondsTimeout = DefaultTimeoutMs)
        {
            _DownloadContext.StartDownload();
            // The async path compares names with current-culture ignore-case, while the
            // synchronous path lower-cases both names; the two can disagree for culture-sensitive
            // characters.
            var info     = (await QueryLogInformationAsync(DefaultTimeoutMs).ConfigureAwait(false)).SingleOrDefault(x => String.Equals(x.Filename, filename, StringComparison.CurrentCultureIgnoreCase));
            var fileSize = info?.FileSize == null ? null : (int?) info.FileSize;

            var fileStream = new FileStream(localFileName, FileMode.Create);
            try
            {
                var blockNumber = 0;
                byte[] buffer;
                do
                {
                    var command  = new DownloadLogFileQuery { Filename=filename, BlockNumber = blockNumber };
                    var response = await LogAndSendAsync<QueryResponse>("Querying log information.", command, millisecondsTimeout).ConfigureAwait(false);
                    buffer = LogfileDeserializer.Deserialize(response.DataJson);
                    // Same one-block lag as in the synchronous download: the length read here
                    // excludes the block about to be written.
                    var progress = fileSize == null ? 0 : ((double)fileStream.Length / fileSize.Value) * 100;
                    DownloadProgressed?.Invoke(this, new DownloadProgressedEventArgs(filename, (int)progress));
                    // Each write and flush is awaited before the cancel flag is checked, so a
                    // cancel takes effect between blocks, never part way through a write.
                    await fileStream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                    await fileStream.FlushAsync().ConfigureAwait(false);
                    blockNumber++;
                } while (buffer.Length == 1024 * 1024 && !_DownloadContext.IsCancellationRequested) ;

               

                // Flushed and closed before the final event, matching the synchronous path.
                await fileStream.FlushAsync().ConfigureAwait(false);
                fileStream.Close();
                DownloadProgressed?.Invoke(this, new DownloadProgressedEventArgs(filename, 100));
            }
            finally
            {
                fileStream?.Dispose();
                _DownloadContext.CancelDownload();
            }
        }

        /// <summary>
        /// Only sets the flag on the shared context; a download in progress stops after its current
        /// block completes.
        /// </summary>
        public void CancelAsyncFileDownload()
        {
            // With no download running this only sets the flag, and the next download clears it
            // when it starts.
            _DownloadContext.CancelDownload();
        }

        /// <summary>
        /// Returns a snapshot of connected clients; TrackClientConnections pushes later changes as
        /// events instead.
        /// </summary>
        public ConnectionInformation[] GetConnectedClients(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllConnectedClientsQuery();
            var response = LogAndSend<QueryResponse>("Querying all connected clients.", command, millisecondsTimeout);
            return ClientInfoJsonDeserializer.Deserialize(response.DataJson);
        }

        public async Task<ConnectionInformation[]> GetConnectedClientsAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new AllConnectedClientsQuery();
            var response = await LogAndSendAsync<QueryResponse>("Querying all connected clients.", command, millisecondsTimeout).ConfigureAwait(false);
            return ClientInfoJsonDeserializer.Deserialize(response.DataJson);
        }

        /// <summary>
        /// The same callback is registered for all three event kinds, so it receives connects,
        /// disconnects and logins alike. T is passed straight through to
        /// SubscriptionManager.Subscribe.
        /// </summary>
        public void TrackClientConnections<T>(Action<EventSubscriptionCallbackArgs<T>> callback, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var trackClientConnectionsCommand = new TrackClientConnectionsCommand();
            LogAndSend<CommandResponse>("Tracking client connections.", trackClientConnectionsCommand, millisecondsTimeout);
            // The server command is sent first, and a failure there throws before any local
            // subscription is made. Calling this twice overwrites the stored subscriptions without
            // unsubscribing the earlier ones.
            _ClientConnectedEventSubscription     = _SubscriptionManager.Subscribe(ConnectionTracking.ConnectionTrackingEventKind.ClientConnected,     callback);
            _ClientDisconnectedEventSubscription  = _SubscriptionManager.Subscribe(ConnectionTracking.ConnectionTrackingEventKind.ClientDisconnected,  callback);
            _ClientLoggedInEventSubscription      = _SubscriptionManager.Subscribe(ConnectionTracking.ConnectionTrackingEventKind.ClientLoggedIn,      callback);
        }

        /// <summary>
        /// The subscriptions are made only after the awaited command completes, so a failed command
        /// leaves the stored fields untouched.
        /// </summary>
        public async Task TrackClientConnectionsAsync<T>(Action<EventSubscriptionCallbackArgs<T>> callback, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var trackClientConnectionsCommand = new TrackClientConnectionsCommand();
            await LogAndSendAsync<CommandResponse>("Tracking client connections.", trackClientConnectionsCommand, millisecondsTimeout).ConfigureAwait(false);
            _ClientConnectedEventSubscription     = _SubscriptionManager.Subscribe(ConnectionTracking.ConnectionTrackingEventKind.ClientConnected,    callback);
            _ClientDisconnectedEventSubscription  = _SubscriptionManager.Subscribe(ConnectionTracking.ConnectionTrackingEventKind.ClientDisconnected, callback);
            _ClientLoggedInEventSubscription      = _SubscriptionManager.Subscribe(ConnectionTracking.ConnectionTrackingEventKind.ClientLoggedIn,     callback);
        }

        /// <summary>
        /// Undoes TrackClientConnections in two steps: a server-side stop command, then the local
        /// unsubscribes.
        /// </summary>
        public void StopTrackingClientConnections(int millisecondsTimeout = DefaultTimeoutMs)
        {
            // A not-connected or not-authenticated error is tolerated so that the local
            // unsubscribes below still run after the connection drops. Any other server error
            // skips them.
            try
            {
                var trackClientConnectionsCommand = new StopTrackingClientConnectionsCommand();
                LogAndSend<CommandResponse>("Stop tracking client connections.", trackClientConnectionsCommand, millisecondsTimeout);
            } 
            catch (ErrorHandling.RaceInformationServerException ex) when (ex.Code == VALRAVIA.RIS.Networking.ErrorCodes.NotConnectedOrAuthenticated.ToString())
            {
                // Ingore this exception, tracking might be stopped automatically when the connection is closed.
            }
            // Each field is cleared right after its unsubscribe so a later stop call passes null.
            // Whether Unsubscribe accepts null depends on SubscriptionManager.
            _SubscriptionManager.Unsubscribe(_ClientConnectedEventSubscription);
            _ClientConnectedEventSubscription = null;
            _SubscriptionManager.Unsubscribe(_ClientDisconnectedEventSubscription);
            _ClientDisconnectedEventSubscription = null;
            _SubscriptionManager.Unsubscribe(_ClientLoggedInEventSubscription);
            _ClientLoggedInEventSubscription = null;
        }

        /// <summary>
        /// Same tolerance of the not-connected error as the synchronous stop; the filter is checked
        /// when the awaited task faults.
        /// </summary>
        public async Task StopTrackingClientConnectionsAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            try
            {
                var stopTrackClientConnectionsCommand = new StopTrackingClientConnectionsCommand();
                await LogAndSendAsync<CommandResponse>("Stop tracking client connections.", stopTrackClientConnectionsCommand, millisecondsTimeout).ConfigureAwait(false);
            } 
            catch(ErrorHandling.RaceInformationServerException ex) when (ex.Code == VALRAVIA.RIS.Networking.ErrorCodes.NotConnectedOrAuthenticated.ToString())
            {
                // Ingore this exception, tracking might be stopped automatically when the connection is closed.
            }
            _SubscriptionManager.Unsubscribe(_ClientConnectedEventSubscription);
            _ClientConnectedEventSubscription = null;
            _SubscriptionManager.Unsubscribe(_ClientDisconnectedEventSubscription);
            _ClientDisconnectedEventSubscription = null;
            _SubscriptionManager.Unsubscribe(_ClientLoggedInEventSubscription);
            _ClientLoggedInEventSubscription = null;
        }

        #region IManagement.Metrics

        /// <summary>
        /// Returns a single PerformanceCounterInformation rather than an array, decoded from the
        /// same DataJson field as the list queries.
        /// </summary>
        public PerformanceCounterInformation GetPerformanceCounters(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command  = new PerformanceCountersQuery();
            var response = LogAndSend<QueryResponse>("Getting performance counters.", command, millisecondsTimeout);
            return PerformanceCountersInfoJsonDeserializer.Deserialize(response.DataJson);
        }

        public async Task<PerformanceCounterInformation> GetPerformanceCountersAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command = new PerformanceCountersQuery();
            var response = await LogAndSendAsync<QueryResponse>("Getting performance counters.", command, millisecondsTimeout);
            return PerformanceCountersInfoJsonDeserializer.Deserialize(response.DataJson);
        }

        /// <summary>
        /// Ping is not logged. Any response within the timeout counts as success, and the reply's
        /// content is ignored.
        /// </summary>
        public void Ping(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var pingQuery = new PingQuery();
            var messageId = _RisConnection.SendMsg(pingQuery);
            _ResponseService.WaitForResponse<QueryResponse>(messageId, millisecondsTimeout);
        }

        /// <summary>
        /// The ping is sent before the task is returned; the task completes when the QueryResponse
        /// with this id arrives.
        /// </summary>
        public Task PingAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var pingQuery = new PingQuery();
            var messageId = _RisConnection.SendMsg(pingQuery);
            return _ResponseService.WaitForResponseAsync<QueryResponse>(messageId, millisecondsTimeout);
        }
        #endregion

        #region IManagement.EventLogs

        /// <summary>
        /// The starting moment is sent as Unix seconds in FromUnixTimestamp, and the entries come
        /// back as EventLog objects.
        /// </summary>
        public EventLog[] GetEventLogsFromDateTime(DateTime dateTime, int millisecondsTimeout = DefaultTimeoutMs)
        {
            // A DateTime of Unspecified kind is treated as local time by DateTimeOffset. The value
            // is truncated to whole seconds since the Unix epoch, so 00:00:01.900 UTC on 1 January
            // 1970 sends 1.
            var fromUnixTimeStamp = new DateTimeOffset(dateTime).ToUnixTimeSeconds();
            var command = new EventLogsQuery
            {
                FromUnixTimestamp = fromUnixTimeStamp
            };
            // The "u" format writes the value as it is, with a trailing Z, and does no conversion,
            // so local 14:00 logs as "14:00:00Z" even though the sent timestamp was converted from
            // local time.
            var response = LogAndSend<QueryResponse>($"Getting eventlogs from {dateTime:u}.", command, millisecondsTimeout);
            return EventDataDeserializer.Deserialize(response.DataJson);
        }

        public async Task<EventLog[]> GetEventLogsFromDateTimeAsync(DateTime dateTime, int millisecondsTimeout = DefaultTimeoutMs)
        {
            var fromUnixTimeStamp = new DateTimeOffset(dateTime).ToUnixTimeSeconds();
            var command = new EventLogsQuery
            {
                FromUnixTimestamp = fromUnixTimeStamp
            };
            var response = await LogAndSendAsync<QueryResponse>($"Getting eventlogs from {dateTime:u}.", command, millisecondsTimeout).ConfigureAwait(false);
            return EventDataDeserializer.Deserialize(response.DataJson);
        }

        #endregion

        /// <summary>
        /// A restart request is neither logged nor retried. The wait covers only the server's
        /// acknowledgement, not the restart itself.
        /// </summary>
        public void RequestServerRestart(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command   = new RequestServerRestartCommand();
            var messageId = _RisConnection.SendMsg(command);
            _ResponseService.WaitForResponse<CommandResponse>(messageId, millisecondsTimeout);
        }

        /// <summary>
        /// Returns once SendMsg has handed off the command; the task tracks only the server's
        /// acknowledgement.
        /// </summary>
        public Task RequestServerRestartAsync(int millisecondsTimeout = DefaultTimeoutMs)
        {
            var command   = new RequestServerRestartCommand();
            var messageId = _RisConnection.SendMsg(command);
            return _ResponseService.WaitForResponseAsync<CommandResponse>(messageId, millisecondsTimeout);
        }

        #region Private helpers

        /// <summary>
        /// Sends before logging because the message id comes from SendMsg. The wait blocks the
        /// calling thread for up to millisecondsTimeout; what happens on timeout is up to
        /// ResponseService.
        /// </summary>
        private T LogAndSend<T>(string logMessage, Google.Protobuf.IMessage message, int millisecondsTimeout) where T : class, Google.Protobuf.IMessage
        {
            var messageId = _RisConnection.SendMsg(message);
            _Logger.Info($"[{messageId}]: " + logMessage);
            // The type argument must match the reply the server sends for this message; which
            // reply types count as a match is decided inside ResponseService.
            return _ResponseService.WaitForResponse<T>(messageId, millisecondsTimeout);
        }

        /// <summary>
        /// The send and the log happen synchronously on the caller's thread; only waiting for the
        /// response is asynchronous.
        /// </summary>
        private Task<T> LogAndSendAsync<T>(string logMessage, Google.Protobuf.IMessage message, int millisecondsTimeout) where T : class, Google.Protobuf.IMessage
        {
            var messageId = _RisConnection.SendMsg(message);
            _Logger.Info($"[{messageId}]: " + logMessage);
            // Because this method is not async, exceptions from SendMsg or the logger reach the
            // caller directly instead of being stored in the returned task.
            return _ResponseService.WaitForResponseAsync<T>(messageId, millisecondsTimeout);
        }

        #endregion
    }
}
