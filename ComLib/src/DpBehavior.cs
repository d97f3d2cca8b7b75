namespace ComLib
{
    /// <summary>
    /// Behaviour of a <see cref="ComLib.DataPoint.DpId"/>.
    /// </summary>
    public enum DpBehavior
    {
        /// <summary>
        /// Dp is read-only.
        /// </summary>
        Info = 0,
        
        /// <summary>
        /// Dp is read-only and can send notifications if value changes.
        /// </summary>
        Status = 1,
        
        /// <summary>
        /// Dp is a command and can be written. Depending on product either not protected or protected by lock mechanism.
        /// </summary>
        Command = 2,
        
        /// <summary>
        /// Dp is hold in NVM.
        /// </summary>
        Nvm = 3,
        
        /// <summary>
        /// Dp is protected and can be written later on by unlocking mechanism.
        /// </summary>
        Protected = 4,

        /// <summary>
        /// Commands can be sent if device is unlocked only
        /// </summary>
        CommandLocked = 5,
    }
}
