/*
 * Forwards defect update notifications to one optional presenter, and does nothing while no
 * presenter is assigned.
 */
using TubeContracts.Rollmap;

namespace TubeSystem.Objects.RollMap {
    public class DefectPresentersRegistrar {
        public IDefectsPresenter Presenter { get; set; }

        public void NotifyUpdate(DefectsData aDefectsData, NotifyAction aNotifyAction) {
            if (Presenter == null) {
                return;
            }
            Presenter.NotifyUpdate(aDefectsData, aNotifyAction);
        }
    }
}
