/*
 * Keeps one SDK connection and, for each data set identifier, a live ClientDataSet plus the
 * DataSet it resolves to, stored in two dictionaries under the same key. Selecting an identifier
 * first tears down any earlier selection for it. It then creates and wires a new ClientDataSet,
 * synchronizes the needed object types and stores the fetched DataSet. Created and modified
 * notifications from each ClientDataSet are re-raised through this controller's own events, so
 * listeners attach here once. Disconnect releases all selections before closing the connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.Types;


namespace quateVia
{
    public class ApplicationController {
        /// <summary>
        /// An entry is added only after synchronization finishes, so an identifier can be in
        /// SelectedClientDataSet without yet being here.
        /// </summary>
        private Dictionary<string, DataSet> selectedDataSet;

        public Dictionary<string, DataSet> SelectedDataSet {
            get => selectedDataSet;
            private set => selectedDataSet = value;
        }

        private Dictionary<string, ClientDataSet> selectedClientDataSet; 

        public Dictionary<string, ClientDataSet> SelectedClientDataSet {
            get => selectedClientDataSet;
            private set => selectedClientDataSet = value;
        }

        private bool isAuthenticated;

        public bool IsAuthenticated {
            get => isAuthenticated;
            private set => isAuthenticated = value;
        }

        public event CustomObjectEventHandler OnCustomObjectCreated;

        public event CustomObjectEventHandler OnCustomObjectModified;

        /// <summary>
        /// Both dictionaries start empty rather than null, so Disconnect and the selection methods
        /// can enumerate and index them before anything is selected.
        /// </summary>
        public ApplicationController(IRisServerSdk sdk) {
            SDK                  = sdk;
            SelectedClientDataSet = new Dictionary<string, ClientDataSet>();
            SelectedDataSet       = new Dictionary<string, DataSet>();
        }

        public IRisServerSdk SDK { get; }
        /// <summary>
        /// IsAuthenticated is reset first and set only after the SDK call completes, so a connect
        /// that throws leaves it false.
        /// </summary>
        public async Task ConnectAsync( string hostname, string username, string password, EncryptionMethod encryptionMethod )
        {
            isAuthenticated = false;
            var clientInformation = new ClientInformation {
                                                              Name        = "INDYCAR Results Viewer",
                                                              Description = "A client for the RIS that shows Results Data."
                                                          };
            await SDK.ConnectAsync( hostname, username, password, encryptionMethod, clientInformation );
            isAuthenticated = true;
        }

        public void Disconnect()
        {
            // The keys are copied because ClearSelectedClientDataSet removes entries, and removing
            // from a Dictionary while enumerating its live key collection throws
            // InvalidOperationException.
            foreach ( string id in new List<string>( SelectedClientDataSet.Keys ) ) ClearSelectedClientDataSet( id );
            if ( Connected() ) SDK.Disconnect();
        }

        public bool Connected()
        {
            // Any state not in this list counts as connected.
            if ( SDK.ConnectionState is RisConnectionState.Disconnected
                                     or RisConnectionState.Disconnecting
                                     or RisConnectionState.Reconnecting
                                     or RisConnectionState.ConnectionFailed
                                     or RisConnectionState.AuthenticationFailed
                                     or RisConnectionState.ConnectionLost )
                return false;
            return true;
        }

        private void OnCustomObjectCreatedEvent( string identifier, Type type, object customObject ) { OnCustomObjectCreated?.Invoke( identifier, type, customObject ); }

        private void OnCustomObjectModifiedEvent( string identifier, Type type, object customObject ) { OnCustomObjectModified?.Invoke( identifier, type, customObject ); }

        

        public async Task SelectIndyCarTimingClientDataSetAsync( string dataSetId ) {
            // Clearing first is required, because InitializeNewDataSetSelection and the later Add
            // both throw ArgumentException if the key is already present.
            ClearSelectedClientDataSet( dataSetId );
            InitializeNewDataSetSelection( dataSetId );
            // ConfigureAwait(true) resumes on the captured synchronization context, so the
            // dictionary update below runs there. If synchronization throws, the new ClientDataSet
            // stays registered with no DataSet entry.
            await SynchronizeIndyCarTimingDataSetWithRis( dataSetId ).ConfigureAwait( true );
            SelectedDataSet.Add(dataSetId, await SelectedClientDataSet[ dataSetId ].GetDataSetAsync() );
        }

        public async Task SelectIndyCarTrackClientDataSetAsync( string dataSetId ) {
            ClearSelectedClientDataSet( dataSetId );
            InitializeNewDataSetSelection( dataSetId );
            await SynchronizeIndyCarTrackDataSetWithRis( dataSetId ).ConfigureAwait( true );
            SelectedDataSet.Add(dataSetId, await SelectedClientDataSet[ dataSetId ].GetDataSetAsync() );
        }

        private void ClearSelectedClientDataSet( string dataSetId )
        {
            // ContainsKey must be checked first, since HasClientDataSetSelected indexes the
            // dictionary and throws KeyNotFoundException for an unknown identifier. Handlers are
            // detached before disposal. Assigning SelectedDataSet[dataSetId] adds the key if it
            // was never set, so the Remove that follows works in either case.
            if ( SelectedClientDataSet.ContainsKey( dataSetId ) && HasClientDataSetSelected( dataSetId ) ) {
                SelectedClientDataSet[ dataSetId ].OnCustomObjectCreated  -= OnCustomObjectCreatedEvent;
                SelectedClientDataSet[ dataSetId ].OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                SelectedClientDataSet[ dataSetId ].Dispose();
                SelectedClientDataSet[ dataSetId ] = null;
                SelectedDataSet[ dataSetId ]       = null;
                SelectedClientDataSet.Remove( dataSetId );
                SelectedDataSet.Remove( dataSetId );
            }
        }

        private void InitializeNewDataSetSelection( string dataSetId )
        {
            var dataSet = new ClientDataSet( SDK, dataSetId );
            dataSet.OnCustomObjectCreated  += OnCustomObjectCreatedEvent;
            dataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
            SelectedClientDataSet.Add( dataSetId, dataSet );
        }

        /// <summary>
        /// Throws KeyNotFoundException for an identifier that was never selected; a null value
        /// exists only briefly inside ClearSelectedClientDataSet.
        /// </summary>
        public bool HasClientDataSetSelected(string dataSetID) { return SelectedClientDataSet[ dataSetID ] != null; }

        private async Task SynchronizeIndyCarTimingDataSetWithRis( string dataSetId ) {
            // The three types synchronize concurrently, and WhenAll completes when all of them
            // finish, surfacing a failure from any one of them.
            await Task.WhenAll(
                               SelectedClientDataSet[ dataSetId ].SynchronizeAsync<RentaVex.Types.Run>(),
                               SelectedClientDataSet[ dataSetId ].SynchronizeAsync<RentaVex.Types.Results>(),
                               SelectedClientDataSet[ dataSetId ].SynchronizeAsync<RentaVex.Types.Competitor>()
                              );
        }

        private async Task SynchronizeIndyCarTrackDataSetWithRis(string dataSetId) {
            await Task.WhenAll(
                               SelectedClientDataSet[ dataSetId ].SynchronizeAsync<RentaVex.Types.Series>()
                              );
        }

        /// <summary>
        /// Each management query passes a 15000 millisecond timeout to the SDK.
        /// </summary>
        public async Task<DataSet[]> GetDataSetsAsync() { return await SDK.Management.GetDataSetsAsync( 15000 ); }
        public async Task<User[]>    GetUsersAsync()    { return await SDK.Management.GetUsersAsync( 15000 ); }
        public async Task<Role[]>    GetRolesAsync()    { return await SDK.Management.GetRolesAsync( 15000 ); }

        /// <summary>
        /// Returns the SDK task directly without awaiting it, so any exception surfaces when the
        /// caller awaits.
        /// </summary>
        public Task<string> FindSchemaAsync<T>( string datasetIdentifier, int millisecondsTimeout = 15000 ) { return SDK.FindSchemaAsync<T>( datasetIdentifier, millisecondsTimeout ); }
    }
}
