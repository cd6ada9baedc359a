/*
 * Turns driver request and result objects into plain-text log blocks with one line per field. Each
 * get...LogString method creates a builder, writes a fixed header line and hands the builder to
 * the matching set...LogStringBuilder method. That method resolves its prefix with
 * getLogMessagePrefix, writes a single line and returns if the object is null, and otherwise
 * writes each field through addString. Result types that hold other logged objects call the nested
 * builder methods with their own prefix plus the field name and a dot, so a LastTransactionResult
 * walks through the transaction, parameter, card data and cancellation writers into one builder.
 * The static fields are read on every call, so changing allowNullString, the margin or NewLine
 * affects every later log string.
 */
using System.Linq;
using System.Text;

using fr.lanbelio.driver;

namespace privoto
{
    /// <summary>
    /// Each logged type has a pair of methods. get...LogString writes a header line plus the
    /// fields. set...LogStringBuilder writes only the fields into a caller's builder, so a nested
    /// object can be written under a longer dotted prefix.
    /// </summary>
    class DriverHelper
    {
        /// <summary>
        /// When false, a null field is written as "" and cannot be told apart from an empty string.
        /// When true, the &lt;null&gt; marker is written instead.
        /// </summary>
        public static bool allowNullString = false;

        /// <summary>
        /// Added only in front of the default type name when the caller gives no prefix. Nested
        /// calls extend a prefix that already holds it, so the margin appears once at the start of
        /// each line, not once per nesting level.
        /// </summary>
        public static string logMargin = "  ";
        /// <summary>
        /// Written by addString for any null field, and returned by the two getNullable methods,
        /// only while allowNullString is true.
        /// </summary>
        public static string nullStringTextMarker = "<null>";
        public static string notApplicableTextMarker = "<NOT APPLICABLE>";

        /// <summary>
        /// Every log line ends with this value rather than Environment.NewLine, so lines end with a
        /// bare line feed.
        /// </summary>
        public static string NewLine = "\n";

        //
        // Private
        //
        private static void addString(StringBuilder sb, string prefix, string fieldName, object fieldValue)
        {
            // Writes one line as prefix + name + " = " + value, e.g. prefix "  EcrConfiguration."
            // and ecrId "E1" give:   EcrConfiguration.ecrId = "E1"
            sb.Append(prefix);

            // The field name is written exactly as the caller passes it, so a dotted name such as
            // "dccDetails.dccUsed" becomes part of the path.
            sb.Append(fieldName);
            sb.Append(" = ");

            // The null rule applies to any field type, not just strings.
            if (fieldValue == null)
            {
                // Example: with allowNullString false, a null version gives
                // EcrConfiguration.version = "" and with it true gives   EcrConfiguration.version
                // = <null>.
                if (allowNullString)
                    sb.Append(nullStringTextMarker);
                else
                    sb.Append("\"\"");
            }
            else if (fieldValue is string)
            {
                // Strings are quoted so that empty values and leading or trailing spaces stay
                // visible. Other types fall through to ToString without quotes.
                sb.Append("\"");
                // The cast cannot fail, because the is check above has already matched a string.
                sb.Append((string)fieldValue);
                sb.Append("\"");
            }
            else
            {
                // A boolean prints as True or False and an enum as its member name, both from
                // ToString and without quotes, so a quoted value in the log always came from a
                // string field.
                sb.Append(fieldValue.ToString());
            }

            // Every field ends its own line, so one addString call always adds exactly one log
            // line.
            sb.Append(DriverHelper.NewLine);
        }

        /// <summary>
        /// Only the null-object branches call this overload, and the text carries the whole message
        /// after the prefix.
        /// </summary>
        private static void addString(StringBuilder sb, string prefix, string text)
        {
            // Free text with no " = " and no quoting, used for the one-line "is null" messages.
            sb.Append(prefix);
            sb.Append(text);
            sb.Append(DriverHelper.NewLine);
        }

        //
        // Public
        //
        public static string getEcrConfigurationLogString(EcrConfiguration ecrConfiguration, string proposedPrefix = null)
        {
            // The capacity is only a starting size; the builder grows as the text needs.
            StringBuilder sb = new StringBuilder(512);

            // The header has no prefix or margin, so it sits to the left of the indented field
            // lines that follow.
            sb.Append("ECR configuration:");
            sb.Append(DriverHelper.NewLine);

            // Null is handled in the builder method, so this always returns at least the header
            // line.
            setEcrConfigurationLogStringBuilder(sb, ecrConfiguration, proposedPrefix);

            // The header plus the builder output are returned as one string whose lines each end
            // in NewLine.
            return sb.ToString();
        }

        /// <summary>
        /// Appends to the caller's builder and returns nothing, so several objects, or one object
        /// inside another, can share one builder and one header.
        /// </summary>
        public static void setEcrConfigurationLogStringBuilder(StringBuilder sb, EcrConfiguration ecrConfiguration, string proposedPrefix = null)
        {
            // With proposedPrefix null this gives "  EcrConfiguration."; a nested caller passes
            // its own full path instead, and then the default name is not used.
            string prefix = getLogMessagePrefix(proposedPrefix, "EcrConfiguration.");

            // A null object becomes a single line and the method returns, so a missing nested
            // object shows up under its path instead of stopping the whole log.
            if (ecrConfiguration == null)
            {
                addString(sb, prefix, "ecrConfiguration is null");
                return;
            }

            // Fields are written in this fixed order, which is also the line order in the log.
            addString(sb, prefix, "ecrId", ecrConfiguration.ecrId);
            addString(sb, prefix, "poiId", ecrConfiguration.poiId);
            addString(sb, prefix, "cashierId", ecrConfiguration.cashierId);
            addString(sb, prefix, "providerId", ecrConfiguration.providerId);
            addString(sb, prefix, "appName", ecrConfiguration.appName);
            addString(sb, prefix, "version", ecrConfiguration.version);
            addString(sb, prefix, "componentDescription", ecrConfiguration.componentDescription);
            addString(sb, prefix, "operatorLanguage", ecrConfiguration.operatorLanguage);
            // If this value is not a string it goes through addString's ToString branch and
            // appears without quotes.
            addString(sb, prefix, "printerAvailable", ecrConfiguration.printerAvailable);
        }

        /// <summary>
        /// Same shape as the other get methods: a fixed header, then the builder method on a fresh
        /// builder.
        /// </summary>
        public static string getPoiConfigurationLogString(PoiConfiguration poiConfiguration, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("POI configuration:");
            sb.Append(DriverHelper.NewLine);

            setPoiConfigurationLogStringBuilder(sb, poiConfiguration, proposedPrefix);

            return sb.ToString();
        }

        public static void setPoiConfigurationLogStringBuilder(StringBuilder sb, PoiConfiguration poiConfiguration, string proposedPrefix = null)
        {
            // Without a caller prefix, a field line reads   PoiConfiguration.address = "..." with
            // the two-space margin in front.
            string prefix = getLogMessagePrefix(proposedPrefix, "PoiConfiguration.");

            if (poiConfiguration == null)
            {
                // Only the object is checked here; its fields may still be null and are then
                // written through addString's null rule.
                addString(sb, prefix, "poiConfiguration is null");
                return;
            }

            addString(sb, prefix, "address", poiConfiguration.address);
            // Whether this value is quoted depends on its runtime type, because only strings get
            // quotes.
            addString(sb, prefix, "maxMessageSize", poiConfiguration.maxMessageSize);
            addString(sb, prefix, "tc1", poiConfiguration.tc1);
            addString(sb, prefix, "tc2", poiConfiguration.tc2);
        }

        /// <summary>
        /// The header text is fixed as "Card data:" whatever prefix is given; the prefix only
        /// changes the field lines.
        /// </summary>
        public static string getCardDataLogString(fr.lanbelio.driver.CardData obj, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("Card data:");
            sb.Append(DriverHelper.NewLine);

            setCardDataLogStringBuilder(sb, obj, proposedPrefix);

            return sb.ToString();
        }

        public static void setCardDataLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.CardData obj, string proposedPrefix = null)
        {
            // When a result writer calls this, proposedPrefix is that writer's path plus
            // "cardData.", so this default is not used.
            string prefix = getLogMessagePrefix(proposedPrefix, "CardData.");

            if (obj == null)
            {
                // The message names the type, not the parameter name obj.
                addString(sb, prefix, "CardData is null");
                return;
            }

            // The five card fields follow in this fixed order, one line each.
            addString(sb, prefix, "cardCapture", obj.cardCapture);
            addString(sb, prefix, "extractedPan", obj.extractedPan);
            addString(sb, prefix, "loyaltyId", obj.loyaltyId);
            addString(sb, prefix, "loyaltyErrorFlag", obj.loyaltyErrorFlag);
            addString(sb, prefix, "schema", obj.schema);
        }

        /// <summary>
        /// Header then builder method, like the other get methods.
        /// </summary>
        public static string getPinChangeResultLogString(fr.lanbelio.driver.PinChangeResult obj, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("Pin Change Result:");
            sb.Append(DriverHelper.NewLine);

            setPinChangeResultLogStringBuilder(sb, obj, proposedPrefix);

            return sb.ToString();
        }

        public static void setPinChangeResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.PinChangeResult obj, string proposedPrefix = null)
        {
            // The default path gives lines such as   PinChangeResult.status = ..., with status
            // written before customerReceipt.
            string prefix = getLogMessagePrefix(proposedPrefix, "PinChangeResult.");

            if (obj == null)
            {
                addString(sb, prefix, "PinChangeResult is null");
                return;
            }

            addString(sb, prefix, "status", obj.status);
            addString(sb, prefix, "customerReceipt", obj.customerReceipt);
        }

        /// <summary>
        /// Also called from setCancellationParamsLogStringBuilder with that writer's path plus
        /// "checkParams.", so the default name applies only to a direct call.
        /// </summary>
        public static void setCheckParamsLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.CheckParams obj, string proposedPrefix = null)
        {
            string prefix = getLogMessagePrefix(proposedPrefix, "CheckParams.");

            if (obj == null)
            {
                addString(sb, prefix, "CheckParams is null");
                return;
            }

            addString(sb, prefix, "checkTrack", obj.checkTrack);
            addString(sb, prefix, "rlmcCode", obj.rlmcCode);
        }

        /// <summary>
        /// The builder starts at 1024 characters and grows only if the text is longer.
        /// </summary>
        public static string getCheckParamsLogString(fr.lanbelio.driver.CheckParams obj, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(1024);

            sb.Append("Check Params:");
            sb.Append(DriverHelper.NewLine);

            setCheckParamsLogStringBuilder(sb, obj, proposedPrefix);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the header, then the cancellation fields, then the nested check parameters, all
        /// in one block.
        /// </summary>
        public static string getCancellationParamsLogString(fr.lanbelio.driver.CancellationParams obj, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(1024);

            sb.Append("Cancellation Params:");
            sb.Append(DriverHelper.NewLine);

            setCancellationParamsLogStringBuilder(sb, obj, proposedPrefix);

            return sb.ToString();
        }

        public static void setCancellationParamsLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.CancellationParams obj, string proposedPrefix = null)
        {
            // A call from setCancellationResultLogStringBuilder passes "
            // CancellationResult.cancellationParams." here, which replaces this default.
            string prefix = getLogMessagePrefix(proposedPrefix, "CancellationParams.");

            if (obj == null)
            {
                addString(sb, prefix, "CancellationParams is null");
                return;
            }

            // These five scalar fields come before the nested check parameters, so the check lines
            // end the block.
            addString(sb, prefix, "ecrTransactionId", obj.ecrTransactionId);
            addString(sb, prefix, "terminalTransactionId", obj.terminalTransactionId);
            addString(sb, prefix, "amount", obj.amount);
            addString(sb, prefix, "currency", obj.currency);
            addString(sb, prefix, "cashierId", obj.cashierId);

            // The nested prefix extends this one, e.g. "
            // CancellationParams.checkParams.checkTrack".
            setCheckParamsLogStringBuilder(sb, obj.checkParams, prefix + "checkParams.");
        }

        /// <summary>
        /// Produces the header followed by the nested parameters, then the status and receipt
        /// lines.
        /// </summary>
        public static string getCancellationResultLogString(fr.lanbelio.driver.CancellationResult obj, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(1024);

            sb.Append("Cancellation Result:");
            sb.Append(DriverHelper.NewLine);

            setCancellationResultLogStringBuilder(sb, obj, proposedPrefix);

            return sb.ToString();
        }

        public static void setCancellationResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.CancellationResult obj, string proposedPrefix = null)
        {
            // With the default prefix, a nested amount line reads
            // CancellationResult.cancellationParams.amount = ...
            string prefix = getLogMessagePrefix(proposedPrefix, "CancellationResult.");

            if (obj == null)
            {
                // For a null object the line is the prefix followed by " = null", e.g.
                // CancellationResult. = null. The text is fixed and does not follow
                // allowNullString.
                addString(sb, prefix, " = null");
                return;
            }

            // The parameters are written before this result's own status and receipts, so the
            // output follows the nesting order.
            setCancellationParamsLogStringBuilder(sb, obj.cancellationParams, prefix + "cancellationParams.");

            // The status and both receipts use this writer's own prefix, not the nested
            // "cancellationParams." path.
            addString(sb, prefix, "status", obj.status);
            addString(sb, prefix, "cashierReceipt", obj.cashierReceipt);
            addString(sb, prefix, "customerReceipt", obj.customerReceipt);
        }

        /// <summary>
        /// Wraps the builder method below with a header line on a fresh 512-character builder.
        /// </summary>
        public static string getIntermediateTransactionResultLogString(fr.lanbelio.driver.IntermediateTransactionResult intermediateTransactionResult, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(512);

            sb.Append("Intermediate transaction result:");
            sb.Append(DriverHelper.NewLine);

            setIntermediateTransactionResultLogStringBuilder(sb, intermediateTransactionResult, proposedPrefix);

            return sb.ToString();
        }

        public static void setIntermediateTransactionResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.IntermediateTransactionResult intermediateTransactionResult, string proposedPrefix = null)
        {
            // Both nested paths are built from this prefix, so passing a caller prefix moves the
            // whole block under it.
            string prefix = getLogMessagePrefix(proposedPrefix, "IntermediateTransactionResult.");

            if (intermediateTransactionResult == null)
            {
                // When this line is written, neither nested block is written.
                addString(sb, prefix, "IntermediateTransactionResult is null");
                return;
            }

            // Each nested object is written under prefix + field name + ".", so its lines sort
            // together under the parent path.
            setTransactionParamsLogStringBuilder(sb, intermediateTransactionResult.transactionParams, prefix + "transactionParams.");
            // A null cardData adds one line ending in "CardData is null" under this path, after
            // the transaction parameter lines.
            setCardDataLogStringBuilder(sb, intermediateTransactionResult.cardData, prefix + "cardData.");
        }

        /// <summary>
        /// Used directly for a standalone header plus parameters; nested writers call the set
        /// method instead.
        /// </summary>
        public static string getTransactionParamsLogString(TransactionParams transactionParams, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(512);

            sb.Append("Transaction parameters:");
            sb.Append(DriverHelper.NewLine);

            setTransactionParamsLogStringBuilder(sb, transactionParams, proposedPrefix);

            return sb.ToString();
        }

        public static void setTransactionParamsLogStringBuilder(StringBuilder sb, TransactionParams transactionParams, string proposedPrefix = null)
        {
            // Nested callers pass "transactionParams." or "finalTransactionParams." under their
            // own path, so their lines do not start with the default name.
            string prefix = getLogMessagePrefix(proposedPrefix, "TransactionParams.");

            if (transactionParams == null)
            {
                // As in the cancellation result writer, a null object gives the prefix followed by
                // " = null", e.g.   TransactionParams. = null.
                addString(sb, prefix, " = null");
                return;
            }

            // Ten fields follow in this fixed order. Amounts appear in their ToString form unless
            // they are strings.
            addString(sb, prefix, "type", transactionParams.type);
            addString(sb, prefix, "mode", transactionParams.mode);
            addString(sb, prefix, "amount", transactionParams.amount);
            addString(sb, prefix, "amountTip", transactionParams.amountTip);
            addString(sb, prefix, "amountCashback", transactionParams.amountCashback);
            addString(sb, prefix, "ecrTransactionId", transactionParams.ecrTransactionId);
            addString(sb, prefix, "transactionReference", transactionParams.transactionReference);
            addString(sb, prefix, "currency", transactionParams.currency);
            addString(sb, prefix, "cashierId", transactionParams.cashierId);
            addString(sb, prefix, "merchantOption", transactionParams.merchantOption);
        }

        /// <summary>
        /// Header then builder method, on a builder that starts at 256 characters.
        /// </summary>
        public static string getMutableDualTransactionParamsLogString(MutableDualTransactionParams mutableDualTransactionParams, string proposedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("Mutable dual transaction paramters:");
            sb.Append(DriverHelper.NewLine);

            setMutableDualTransactionParamsLogStringBuilder(sb, mutableDualTransactionParams, proposedPrefix);

            return sb.ToString();
        }

        public static void setMutableDualTransactionParamsLogStringBuilder(StringBuilder sb, MutableDualTransactionParams mutableDualTransactionParams, string proposedPrefix = null)
        {
            // The default path gives lines such as   MutableDualTransactionParams.amount = ...
            string prefix = getLogMessagePrefix(proposedPrefix, "MutableDualTransactionParams.");

            if (mutableDualTransactionParams == null)
            {
                // The message starts with a lowercase name, like the two configuration writers.
                addString(sb, prefix, "mutableDualTransactionParams is null");
                return;
            }

            addString(sb, prefix, "amount", mutableDualTransactionParams.amount);
            addString(sb, prefix, "merchantOption", mutableDualTransactionParams.merchantOption);
        }

        /// <summary>
        /// The header reads "Terminal status:" while the field lines use the TerminalStatus type
        /// name as their path.
        /// </summary>
        public static string getTestConnectionStatusLogString(TerminalStatus status, string preferedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("Terminal status:");
            sb.Append(DriverHelper.NewLine);

            setTestConnectionStatusLogStringBuilder(sb, status, preferedPrefix);

            return sb.ToString();
        }

        public static void setTestConnectionStatusLogStringBuilder(StringBuilder sb, TerminalStatus status, string preferedPrefix = null)
        {
            // This parameter is named preferedPrefix but is passed on in the same way as
            // proposedPrefix elsewhere.
            string prefix = getLogMessagePrefix(preferedPrefix, "TerminalStatus.");

            if (status == null)
            {
                addString(sb, prefix, "TerminalStatus is null");
                return;
            }

            // Four status fields in fixed order; a field that is not a string, such as a count, is
            // written unquoted.
            addString(sb, prefix, "generalStatus", status.generalStatus);
            addString(sb, prefix, "serialNumber", status.serialNumber);
            addString(sb, prefix, "pendingTransactions", status.pendingTransactions);
            addString(sb, prefix, "storeCode", status.storeCode);
        }

        /// <summary>
        /// Produces the largest single block here, so the builder starts at 1024 characters.
        /// </summary>
        public static string getTransactionResultLogString(fr.lanbelio.driver.TransactionResult result, string preferedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(1024);

            sb.Append("Transaction result:");
            sb.Append(DriverHelper.NewLine);

            setTransactionResultLogStringBuilder(sb, result, preferedPrefix);

            return sb.ToString();
        }

        public static void setTransactionResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.TransactionResult result, string preferedPrefix = null)
        {
            // Each nested path below is built from this prefix, so the result and all its nested
            // parts share one root.
            string prefix = getLogMessagePrefix(preferedPrefix, "TransactionResult.");

            if (result == null)
            {
                addString(sb, prefix, "TransactionResult is null");
                return;
            }

            // The writing order here sets the line order in the log. Nested parameters come first,
            // then the scalar fields, with card data in between.
            setTransactionParamsLogStringBuilder(sb, result.finalTransactionParams, prefix + "finalTransactionParams.");
            // The transaction id is written between two nested blocks, so it appears after the
            // parameter lines and before the card lines.
            addString(sb, prefix, "terminalTransactionId", result.terminalTransactionId);
            setCardDataLogStringBuilder(sb, result.cardData, prefix + "cardData.");
            addString(sb, prefix, "status", result.status);
            addString(sb, prefix, "responseCode", result.responseCode);
            addString(sb, prefix, "authorizationCode", result.authorizationCode);
            addString(sb, prefix, "signatureRequired", result.signatureRequired);
            addString(sb, prefix, "forcedOffline", result.forcedOffline);

            // These four lines read dccDetails directly rather than through a nested writer, so
            // the "dccDetails." part is written into the field name, e.g.
            // TransactionResult.dccDetails.dccUsed = ...
            addString(sb, prefix, "dccDetails.dccOffered", result.dccDetails.dccOffered);
            addString(sb, prefix, "dccDetails.dccUsed", result.dccDetails.dccUsed);
            addString(sb, prefix, "dccDetails.dccAmount", result.dccDetails.dccAmount);
            addString(sb, prefix, "dccDetails.dccCurrency", result.dccDetails.dccCurrency);

            // The remaining scalar fields follow, with both receipts last.
            addString(sb, prefix, "privateData", result.privateData);
            addString(sb, prefix, "issuerOption", result.issuerOption);
            addString(sb, prefix, "parBank", result.parBank);
            addString(sb, prefix, "merchantId", result.merchantId);
            addString(sb, prefix, "terminalId", result.terminalId);
            addString(sb, prefix, "cashierReceipt", result.cashierReceipt);
            addString(sb, prefix, "customerReceipt", result.customerReceipt);
        }

        /// <summary>
        /// Header then the builder method, which itself nests the transaction and cancellation
        /// writers.
        /// </summary>
        public static string getLastTransactionResultLogString(fr.lanbelio.driver.LastTransactionResult lastTransactionResult, string preferedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(1024);

            sb.Append("Last transaction result:");
            sb.Append(DriverHelper.NewLine);

            setLastTransactionResultLogStringBuilder(sb, lastTransactionResult, preferedPrefix);

            return sb.ToString();
        }

        public static void setLastTransactionResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.LastTransactionResult lastTransactionResult, string preferedPrefix = null)
        {
            // Both nested paths extend this one, which makes their lines the longest in the log.
            string prefix = getLogMessagePrefix(preferedPrefix, "LastTransactionResult.");

            if (lastTransactionResult == null)
            {
                addString(sb, prefix, "LastTransactionResult is null");
                return;
            }

            // With the default prefix, a final amount is written as "
            // LastTransactionResult.transactionResult.finalTransactionParams.amount = ...". The
            // transaction result and the cancellation result each add one line of their own if
            // null.
            setTransactionResultLogStringBuilder(sb, lastTransactionResult.transactionResult, prefix + "transactionResult.");
            setCancellationResultLogStringBuilder(sb, lastTransactionResult.cancellationResult, prefix + "cancellationResult.");
            // The state line is written last, after both nested blocks, with the top-level prefix.
            addString(sb, prefix, "lastTransactionState", lastTransactionResult.lastTransactionState);
        }

        //
        // Terminal activation result
        //
        public static string getTerminalActivationResultLogString(fr.lanbelio.driver.TerminalActivationResult terminalActivationResult, string preferedPrefix = null)
        {
            // Header then builder method on a fresh builder.
            StringBuilder sb = new StringBuilder(512);

            sb.Append("Terminal activation result:");
            sb.Append(DriverHelper.NewLine);

            setTerminalActivationResultLogStringBuilder(sb, terminalActivationResult, preferedPrefix);

            return sb.ToString();
        }

        public static void setTerminalActivationResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.TerminalActivationResult terminalActivationResult, string preferedPrefix = null)
        {
            // The default path gives lines such as   TerminalActivationResult.success = ...
            string prefix = getLogMessagePrefix(preferedPrefix, "TerminalActivationResult.");

            if (terminalActivationResult == null)
            {
                addString(sb, prefix, "TerminalActivationResult is null");
                return;
            }

            // Seven fields in fixed order, starting with success and ending with errorMessage.
            addString(sb, prefix, "success", terminalActivationResult.success);
            addString(sb, prefix, "merchantId", terminalActivationResult.merchantId);
            addString(sb, prefix, "terminalId", terminalActivationResult.terminalId);
            addString(sb, prefix, "merchantName", terminalActivationResult.merchantName);
            addString(sb, prefix, "location", terminalActivationResult.location);
            addString(sb, prefix, "serialNumber", terminalActivationResult.serialNumber);
            addString(sb, prefix, "errorMessage", terminalActivationResult.errorMessage);
        }

        //
        //  Terminal app update result
        //
        public static string getTerminalUpdateResultLogString(fr.lanbelio.driver.TerminalUpdateResult terminalUpdateResult, string preferedPrefix = null)
        {
            // Same pattern: a fixed header followed by the builder output.
            StringBuilder sb = new StringBuilder(256);

            sb.Append("Terminal update result:");
            sb.Append(DriverHelper.NewLine);

            setTerminalUpdateResultLogStringBuilder(sb, terminalUpdateResult, preferedPrefix);

            return sb.ToString();
        }

        public static void setTerminalUpdateResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.TerminalUpdateResult terminalUpdateResult, string preferedPrefix = null)
        {
            // The default path gives lines such as   TerminalUpdateResult.errorMessage = "..."
            string prefix = getLogMessagePrefix(preferedPrefix, "TerminalUpdateResult.");

            if (terminalUpdateResult == null)
            {
                addString(sb, prefix, "TerminalUpdateResult is null");
                return;
            }

            // Two lines only, success then errorMessage, each under the same prefix.
            addString(sb, prefix, "success", terminalUpdateResult.success);
            addString(sb, prefix, "errorMessage", terminalUpdateResult.errorMessage);
        }

        //
        // Balance inquiry result
        //
        public static void setBalanceInquiryResultLogStringBuilder(StringBuilder sb, fr.lanbelio.driver.BalanceInquiryResult result, string preferedPrefix = null)
        {
            // The default path is "  BalanceInquiryResult." and the nested card data path extends
            // it.
            string prefix = getLogMessagePrefix(preferedPrefix, "BalanceInquiryResult.");

            if (result == null)
            {
                addString(sb, prefix, "BalanceInquiryResult is null");
                return;
            }

            // The three balance fields are written before the card data block.
            addString(sb, prefix, "status", result.status);
            addString(sb, prefix, "amount", result.amount);
            addString(sb, prefix, "currency", result.currency);

            // Card data comes after the scalar fields, under "  BalanceInquiryResult.cardData." by
            // default.
            setCardDataLogStringBuilder(sb, result.cardData, prefix + "cardData.");
        }

        /// <summary>
        /// Adds the header, then fills the builder through the set method declared above.
        /// </summary>
        public static string getBalanceInquiryResultLogString(fr.lanbelio.driver.BalanceInquiryResult result, string preferedPrefix = null)
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("Balance inquiry result:");
            sb.Append(DriverHelper.NewLine);

            setBalanceInquiryResultLogStringBuilder(sb, result, preferedPrefix);

            return sb.ToString();
        }

        /// <summary>
        /// With allowNullString off, null comes back as null. With it on, null comes back as the
        /// marker. Non-null strings are returned unchanged.
        /// </summary>
        public static string getNullableStringText(string str)
        {
            // Both conditions must hold; with allowNullString off, null passes through unchanged.
            if (allowNullString && str == null)
                return nullStringTextMarker;
            // No quotes are added here, unlike getNullableLogStringText, so the value fits into
            // other text as it is.
            return str;
        }

        /// <summary>
        /// Quotes the value the way addString quotes strings, so text built by hand matches the
        /// field lines. With allowNullString on, null gives the unquoted marker.
        /// </summary>
        public static string getNullableLogStringText(string str)
        {
            if (allowNullString && str == null)
                return nullStringTextMarker;
            // Concatenating null yields "", so with allowNullString off a null gives "" and "ab"
            // gives "ab" in quotes.
            return "\"" + str + "\"";
        }

        /// <summary>
        /// A caller's prefix is used exactly as given, with no margin added; an empty one yields no
        /// prefix at all. Without one, the prefix is the two-space margin plus the type name, e.g.
        /// "  TerminalStatus.". A null defaultName counts as "".
        /// </summary>
        public static string getLogMessagePrefix(string proposedPrefix, string defaultName = null)
        {
            // Example: getLogMessagePrefix(null, null) gives just the two-space margin.
            if (defaultName == null) defaultName = "";
            // Only null counts as missing. Example: getLogMessagePrefix(null, "CardData.") gives "
            // CardData.", while getLogMessagePrefix("Res.cardData.", "CardData.") gives
            // "Res.cardData.".
            if (proposedPrefix == null) return logMargin + defaultName;
            return proposedPrefix;
        }
    }
}
