namespace dradelin.Engine.Utility
{
    //! A cooked data structure requires that the data associated with the
    //! structure is filled into the structure be a client, after which the structure
    //! finishes any pre-processing nessisary to make it optimal
    public interface ICookable
    {
        /// <summary>
        /// It takes no arguments, so all input must already be in the structure when it is called.
        /// </summary>
        void Cook();
    }
}
