using System.Collections;

namespace TubeContracts.Infrastructure.Observables
{
    /// <summary>
    /// Non-generic view of an ObservableDictionary, as the settings logger finds and subscribes it.
    /// </summary>
    public interface IObservableDictionary : IDictionary, INotifyDictionaryChanged
    {
    }
}
