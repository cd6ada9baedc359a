/*
 * Dumps driver result and parameter objects field by field through ConsoleLog, one line per field
 * in the form "Prefix.field=value". Each Log method prints a null object as a single "is null"
 * line. For nested objects it calls the matching Log method with a dotted prefix built by
 * GetFullVarName, so a TransactionResult expands into its params, card data and DCC details. The
 * fnNumber argument grows by one at each nesting level, so every printed line is labeled with the
 * method that made the first call, not with a logging helper.
 */
using fr.lanbelio.driver.nativeapi;

using In = System.Runtime.InteropServices.InAttribute;
using Out = System.Runtime.InteropServices.OutAttribute;

namespace fr.lanbelio.driver
{
    public class DriverLogger
    {
        /// <summary>
        /// Guards the label parts in GetPrintableVarValue so that a null name prints as
        /// "&lt;null&gt;" instead of vanishing.
        /// </summary>
        private static string GetNullableStringValue(string str)
        {
            if (str == null)
            {
                return "<null>";
            }
            return str;
        }

        /// <summary>
        /// Chooses the printed prefix: the caller's dotted path when one is given, for example
        /// "TransactionResult.cardData", otherwise the bare type name.
        /// </summary>
        private static string GetFullTypeName(string defaultVarName, string optionalVarName)
        {
            if (optionalVarName == null)
            {
                return defaultVarName;
            }
            return optionalVarName;
        }

        private static string GetFullVarName(string a, string b)
        {
            return $"{a}.{b}";
        }

        /// <summary>
        /// Formats one output line, printing a null value as "NULL" and anything else through
        /// ToString; GetPrintableVarValue("CardData", "schema", null) gives "CardData.schema=NULL".
        /// </summary>
        private static string GetPrintableVarValue(string parentVarName, string varName, object varValue)
        {
            string v;
            if (varValue == null)
            {
                v = "NULL";
            }
            else
            {
                v = varValue.ToString();
            }
            return $"{GetNullableStringValue(parentVarName)}.{GetNullableStringValue(varName)}={v}";
        }


        /// <summary>
        /// Passing fnNumber+1 to ConsoleLog.D accounts for this method's frame: with fnNumber 0,
        /// ConsoleLog.D(1) labels the line with the method that called LogTerminalStatus.
        /// </summary>
        public static void LogTerminalStatus(int fnNumber, TerminalStatus obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("TerminalStatus", optionalVarName);

            // A null object yields one line and returns, so its fields are never read.
            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            // Values go through ToString, so an enum field prints its member name and a bool
            // prints True or False.
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "generalStatus", obj.generalStatus));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "serialNumber", obj.serialNumber));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "pendingTransactions", obj.pendingTransactions));
        }

        public static void LogDccDetails(int fnNumber, DccDetails obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("DccDetails", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "dccOffered", obj.dccOffered));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "dccUsed", obj.dccUsed));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "dccAmount", obj.dccAmount));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "dccCurrency", obj.dccCurrency));
        }

        /// <summary>
        /// Nested objects are logged by their own methods with fnNumber+1: LogTransactionParams(1)
        /// then calls ConsoleLog.D(2), whose stack walk skips LogTransactionParams and this method
        /// and still lands on the original caller.
        /// </summary>
        public static void LogTransactionResult(int fnNumber, TransactionResult obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("TransactionResult", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            // The order of the calls below sets the order of the output lines, and nested objects
            // are printed inline at their position.
            LogTransactionParams(fnNumber + 1, obj.finalTransactionParams, GetFullVarName(varTypeName, "finalTransactionParams"));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "terminalTransactionId", obj.terminalTransactionId));
            LogCardData(fnNumber + 1, obj.cardData, GetFullVarName(varTypeName, "cardData"));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "status", obj.status));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "responseCode", obj.responseCode));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "authorizationCode", obj.authorizationCode));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "cashierReceipt", obj.cashierReceipt));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "customerReceipt", obj.customerReceipt));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "signatureRequired", obj.signatureRequired));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "forcedOffline", obj.forcedOffline));
            // A null dccDetails shows up as the single line "TransactionResult.dccDetails is
            // null".
            LogDccDetails(fnNumber + 1, obj.dccDetails, GetFullVarName(varTypeName, "dccDetails"));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "privateData", obj.privateData));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "issuerOption", obj.issuerOption));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "parBank", obj.parBank));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "merchantId", obj.merchantId));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "terminalId", obj.terminalId));
        }

        /// <summary>
        /// Also called from LogTransactionResult and LogIntermediateTransactionResult with a dotted
        /// prefix, so its lines then read like
        /// "TransactionResult.finalTransactionParams.amount=...".
        /// </summary>
        public static void LogTransactionParams(int fnNumber, TransactionParams obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("TransactionParams", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "type", obj.type));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "mode", obj.mode));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "amount", obj.amount));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "amountTip", obj.amountTip));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "amountCashback", obj.amountCashback));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "ecrTransactionId", obj.ecrTransactionId));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "currency", obj.currency));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "cashierId", obj.cashierId));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "merchantOption", obj.merchantOption));
        }

        /// <summary>
        /// Prints one state line, then a full LogTransactionResult dump under the prefix
        /// "LastTransactionResult.transactionResult", so the deepest lines carry prefixes like
        /// "LastTransactionResult.transactionResult.cardData".
        /// </summary>
        public static void LogLastTransactionResault(int fnNumber, LastTransactionResult obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("LastTransactionResult", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "type", obj.lastTransactionState));
            LogTransactionResult(fnNumber + 1, obj.transactionResult, GetFullVarName(varTypeName, "transactionResult"));
        }

        /// <summary>
        /// Reached directly or through LogTransactionResult and LogIntermediateTransactionResult,
        /// and the printed prefix shows which path was taken.
        /// </summary>
        public static void LogCardData(int fnNumber, CardData obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("CardData", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "cardCapture", obj.cardCapture));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "extractedPan", obj.extractedPan));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "loyaltyId", obj.loyaltyId));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "schema", obj.schema));
        }

        /// <summary>
        /// Logs no scalar fields of its own, so every line it produces comes from the nested params
        /// and card data dumps.
        /// </summary>
        public static void LogIntermediateTransactionResult(int fnNumber, IntermediateTransactionResult obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("IntermediateTransactionResult", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            LogTransactionParams(fnNumber + 1, obj.transactionParams, GetFullVarName(varTypeName, "transactionParams"));
            LogCardData(fnNumber + 1, obj.cardData, GetFullVarName(varTypeName, "cardData"));
        }

        /// <summary>
        /// Logs only amount and merchantOption under the given prefix.
        /// </summary>
        public static void LogMutableDualTransactionParams(int fnNumber, MutableDualTransactionParams obj, string optionalVarName = null)
        {
            string varTypeName = GetFullTypeName("MutableDualTransactionParams", optionalVarName);

            if (obj == null)
            {
                ConsoleLog.D(fnNumber + 1, varTypeName + " is null");
                return;
            }

            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "amount", obj.amount));
            ConsoleLog.D(fnNumber + 1, GetPrintableVarValue(varTypeName, "merchantOption", obj.merchantOption));
        }
    }
}
