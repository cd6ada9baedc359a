/*
 * Carries the transaction request and the card data the driver passes in the middle of a dual
 * transaction. ToManaged turns both into one managed IntermediateTransactionResult, and NativeFini
 * releases their driver memory through each nested struct's own NativeFini.
 */
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native IntermediateTransactionResult, handed to onDualProcessing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeIntermediateTransactionResult : INativeStruct, IConvertiableToManaged<IntermediateTransactionResult>
    {
        /// <summary>
        /// Both nested structs exist from construction, so NativeFini and ToManaged call into them
        /// with no null check.
        /// </summary>
        public NativeTransactionParams transactionParams = new NativeTransactionParams();
        public NativeCardData cardData = new NativeCardData();

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            transactionParams.NativeFini();
            cardData.NativeFini();
        }

        public IntermediateTransactionResult ToManaged()
        {
            IntermediateTransactionResult managed = new IntermediateTransactionResult();
            managed.transactionParams = transactionParams.ToManaged();
            managed.cardData = cardData.ToManaged();
            return managed;
        }
    }
}
