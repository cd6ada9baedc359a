/*
 * Contract for a terminal driver that is opened with ECR and POI configurations, then runs
 * transactions, cancellations, card reads, PIN change, balance inquiry, gift-card reservation,
 * activation, update and connection tests, each returning one of the result classes. It extends
 * IDisposable alongside close. Three abort methods match processTransaction, getCardData and
 * pinChange by name.
 */
using System;

namespace fr.lanbelio.driver
{
    public interface IDriver : IDisposable
    {
        void open(EcrConfiguration ecrConfiguration, PoiConfiguration poiConfiguration);
        void close();
        TerminalStatus testConnection();
        TransactionResult processTransaction(TransactionParams transactionParams, ITransactionHandler handler);
        void abortProcessingTransaction();
        TransactionResult processCheckTransaction(TransactionParams transactionParams, CheckParams checkParams);
        CardData getCardData();
        void abortGettingCardData();
        PinChangeResult pinChange();
        void abortPinChange();
        CancellationResult transactionCancellation(CancellationParams cancellationParams);
        LastTransactionResult getLastTransaction();
        BalanceInquiryResult balanceInquiry(string accountId);
        TerminalActivationResult activateTerminal(int timeout);
        TerminalUpdateResult updateTerminal(int timeout);
        GiftCardReservationResult giftCardReservation(GiftCardReservationParams giftCardReservationParams);
        void setDiagnosticOptions(string diagnosticOptions);
        int getApiVersion();
        string getCoreVersion();
        string getVersion();
    }
}
