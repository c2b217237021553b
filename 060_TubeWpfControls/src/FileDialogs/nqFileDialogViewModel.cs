/*
 * Builds the list of root folders the file dialog shows. The constructor adds the Computer root to
 * Items, then adds the Favorites, Libraries, Network and local tube storage roots only when their
 * flags are true, each fetched from nqFileDialogModel. Setting LocalTubeStorageMapPath adds
 * another local tube storage root for that path, and the indexer maps a navigation value back to
 * the root held for it.
 */
using System.Windows;
using System.Windows.Markup;
using TubeWpfControls.FileDialogs.Model;



namespace TubeWpfControls.FileDialogs
{
    /// <summary>
    /// View model of the file dialog holding the root folders it shows.
    /// </summary>
    public class nqFileDialogViewModel : nqFileDialogViewModelBase
    {
        private string _LocalTubeStorageMapPath;
        [ConstructorArgument("libraries")]
        public bool libraries { get; set; }
        [ConstructorArgument("network")]
        public bool network { get; set; }
        [ConstructorArgument("localtubestorage")]
        public bool localtubestorage { get; set; }
        [ConstructorArgument("favorites")]
        public object favorites { get; set; } = DependencyProperty.UnsetValue;

        public string LocalTubeStorageMapPath
        {
            get
            {
                return _LocalTubeStorageMapPath;
            }
            set
            {
                _LocalTubeStorageMapPath = value;
                // Each assignment appends a new root to Items without removing an earlier one, so
                // setting the path twice leaves two local tube storage roots, with
                // LocalTubeStorage pointing at the latest.
                Items.Add(LocalTubeStorage = nqFileDialogModel.GetLocalTubeStorage(_LocalTubeStorageMapPath));
            }
        }


        protected internal nqFileDialogFolderRoot this[nqNavigationObject index]
        {
            get
            {
                // Returns the root stored for the given navigation value, or null for any value
                // not listed in the switch.
                switch (index)
                {
                    case nqNavigationObject.Computer:
                        return Computer;

                    case nqNavigationObject.Favorites:
                        return Favorites;

                    case nqNavigationObject.Libraries:
                        return Libraries;

                    case nqNavigationObject.Network:
                        return Network;
                    case nqNavigationObject.LocalTubeStorage:
                        return LocalTubeStorage;
                    default:
                        return null;
                }
            }
        }


        /// <summary>
        /// Constructor requires values set directly
        /// </summary>
        /// <param name="favorites"></param>
        /// <param name="libraries"></param>
        /// <param name="network"></param>
        /// <param name="localtubestorage"></param>
        public nqFileDialogViewModel(bool favorites, bool libraries, bool network, bool localtubestorage)
        {
            // Computer is added first and regardless of the flags; the other roots follow in the
            // order Favorites, Libraries, Network, local tube storage.
            Items.Add(Computer = nqFileDialogModel.GetComputer());
            if (favorites) Items.Add(Favorites = nqFileDialogModel.GetFavorites());
            if (libraries) Items.Add(Libraries = nqFileDialogModel.GetLibraries());
            if (network) Items.Add(Network = nqFileDialogModel.GetNetwork());
            // The constructor runs before any property can be set, so the path passed here is
            // still the backing field's default, null.
            if (localtubestorage) Items.Add(LocalTubeStorage = nqFileDialogModel.GetLocalTubeStorage(LocalTubeStorageMapPath));
        }
    }    
}
