namespace JalbeNix.Vision.Contracts
{
    public interface ICameraIO
    {
        /// <summary>
        /// Gets/Sets the state of the FLASH Output Signal.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [signal value is set]; otherwise, <c>false</c>.
        /// </value>
        bool FlashOutputSignalStateIsSet { get; set; }


        /// <summary>
        /// Read-only, because this is an input line.
        /// </summary>
        bool TriggerInputSignalStateIsSet { get; }

    }
}
