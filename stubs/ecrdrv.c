/*
 * Stand-in for the vendor's native terminal driver library (EcrDrv) and for the payment terminal
 * behind it, neither of which can be had on these machines. It exports the functions that
 * fr.lanbelio.driver.nativeapi.NativeDriver declares, in the ABI of its structs, and keeps the
 * "terminal" as the state of each context: it opens no connection. Built as libEcrDrv.so by
 * stubs/EcrDrv.targets; ECRDRV_API_VERSION and ECRDRV_CORE_VERSION come from the solution's version.
 *
 * Rules:
 * - Every call is logged through the log callback, errors at Error level. new, destroy, the two
 *   version calls and setDiagnosticOptions work at any time; every other call gives DriverNotOpen
 *   (108) before open and after close. One operation runs at a time: another one meanwhile gives
 *   PoiIsBusy (107); the abort calls and getLastTransaction (then InProgress) work during it. The
 *   context lock is never held while a callback runs, so callbacks and other threads may call in.
 * - open: ParamIsNull (100) without the ECR id or the POI address, TransportConnectFailure (102)
 *   unless the address is host:port, InvalidCall (110) when already open. Identity: terminalId is
 *   the poiId, merchantId the providerId, merchantName the appName, location the address,
 *   storeCode the ecrId, serialNumber "SN" and a hash of the address.
 * - The presented card and its account come from setDiagnosticOptions, "key=value" pairs split by
 *   ';': card (12 to 19 digits, or none), balance (minor units), currency, loyalty and capture
 *   (Chip, Contactless, MagneticStripe, TapPhone, Other). Each call starts from the defaults (the
 *   card 4000123412341234, capture Chip, currency 978, no loyalty id); an account keeps its balance
 *   unless balance is given, and a new one starts with 100000. ParamIsNull on null,
 *   MessageFormatError (109) on a malformed string. Card data: the PAN masked but for its first
 *   six and last four digits, the bank id its first six, the scheme from its first digits.
 * - getCardData, pinChange and processTransaction wait for a presented card until it comes, until
 *   their abort, or until tc1 milliseconds of the POI configuration pass (TransportReceiveTimeout,
 *   105; tc1 0 waits without end). An aborted getCardData gives empty card data, an aborted
 *   pinChange or transaction status NOK.
 * - processTransaction: onTransactionStarted (whose runtime abort aborts it), then
 *   onTransactionStatus for WaitingForCard, ApplicationSelection, PinRequired (Chip only) and
 *   BankAuthorization, and in Dual mode onDualProcessing after the card is read; the amount and
 *   merchantOption that the handler leaves go on. Every run gets the next terminalTransactionId.
 *   Purchase, CashAdvance and PreAuthorisationCompletion debit amount + tip + cashback from the
 *   card's account, declined with response code 51 when it is short; Refund credits it;
 *   PreAuthorisation leaves it. Approved: response code 00, an authorization code hashed from the
 *   transaction, DCC offered when the currency is not the account's, a signature required for
 *   MagneticStripe, cashier and customer receipts; aborted: response code 17. Approved
 *   transactions go into the journal, whose open entries are testConnection's pending count.
 * - processCheckTransaction keeps only the currency of the params; privateData is a three-digit
 *   code hashed from checkTrack and rlmcCode.
 * - transactionCancellation finds the newest approved transaction whose ids equal every id given
 *   (one at least), reverses it once (the amount goes back to the account) and echoes the params;
 *   NOK when none is found or it is cancelled already.
 * - getLastTransaction: NotFound before any transaction, check transaction, cancellation or gift
 *   card reservation; then Finished with the last of them.
 * - balanceInquiry: the presented card's account; accountId null or the card's PAN; NOK for any
 *   other account or with no card.
 * - activateTerminal fills the identity above; updateTerminal fails with a message before it.
 * - giftCardReservation: NOK without cardId1; otherwise the next terminalTransactionId, references
 *   hashed from the card ids and the number, a validity date one year ahead, the ids echoed and
 *   receipts.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#if !defined(ECRDRV_API_VERSION) || !defined(ECRDRV_CORE_VERSION)
#error "define ECRDRV_API_VERSION and ECRDRV_CORE_VERSION (stubs/EcrDrv.targets does)"
#endif

typedef int32_t i32;
typedef int64_t i64;

enum { NO_ERROR = 0, INTERNAL_ERROR = 1, PARAM_IS_NULL = 100, TRANSPORT_CONNECT_FAILURE = 102,
       TRANSPORT_RECEIVE_TIMEOUT = 105, POI_IS_BUSY = 107, DRIVER_NOT_OPEN = 108,
       MESSAGE_FORMAT_ERROR = 109, INVALID_CALL = 110 };
enum { LOG_VERBOSE, LOG_DEBUG, LOG_INFO, LOG_WARNING, LOG_ERROR };
enum { STATUS_OK, STATUS_NOK };
enum { CAPTURE_CHIP, CAPTURE_CONTACTLESS, CAPTURE_MAGNETIC_STRIPE, CAPTURE_TAP_PHONE, CAPTURE_OTHER };
enum { PURCHASE, REFUND, CASH_ADVANCE, PRE_AUTHORISATION, PRE_AUTHORISATION_COMPLETION };
enum { MODE_DIRECT, MODE_DUAL };
enum { WAITING_FOR_CARD, APPLICATION_SELECTION, PIN_REQUIRED, BANK_AUTHORIZATION };
enum { LAST_NOT_FOUND, LAST_IN_PROGRESS, LAST_FINISHED };

/* The structs of NativeDriver, field for field: bool is a 4-byte int, an enum an int. */
typedef struct { char *ecrId, *poiId, *cashierId, *providerId, *appName, *version,
                 *componentDescription, *operatorLanguage; i32 printerAvailable; } EcrConfiguration;
typedef struct { char *address; i32 maxMessageSize, tc1, tc2; } PoiConfiguration;
typedef struct { i32 generalStatus; char *serialNumber; i32 pendingTransactions; char *storeCode; } TerminalStatus;
typedef struct { i32 cardCapture; char *extractedPan, *panSequenceNumber, *bankId, *loyaltyId;
                 i32 loyaltyErrorFlag; char *schema, *applicationId; } CardData;
typedef struct { i32 dccOffered, dccUsed; i64 dccAmount; i32 dccCurrency; } DccDetails;
typedef struct { i32 type, mode; i64 amount, amountTip, amountCashback; char *ecrTransactionId,
                 *transactionReference; i32 currency; char *cashierId, *merchantOption; } TransactionParams;
typedef struct { TransactionParams finalTransactionParams; char *terminalTransactionId; CardData cardData;
                 i32 status; char *responseCode, *authorizationCode, *cashierReceipt, *customerReceipt;
                 i32 signatureRequired, forcedOffline; DccDetails dccDetails; char *privateData,
                 *issuerOption, *parBank, *merchantId, *terminalId; } TransactionResult;
typedef struct { char *checkTrack, *rlmcCode; } CheckParams;
typedef struct { char *ecrTransactionId, *terminalTransactionId; i64 amount; i32 currency; char *cashierId;
                 CheckParams *checkParams; } CancellationParams;
typedef struct { CancellationParams cancellationParams; i32 status; char *cashierReceipt, *customerReceipt; } CancellationResult;
typedef struct { i64 amount; i32 currency; char *cardId1, *cardId2, *productType, *ecrTransactionId; } GiftCardReservationParams;
typedef struct { i32 status; i64 amount; i32 currency; char *merchantId, *euronetReference, *providerReference,
                 *validityDate, *ecrTransactionId, *terminalTransactionId, *cashierReceipt,
                 *customerReceipt; } GiftCardReservationResult;
typedef struct { i32 lastTransactionState; TransactionResult *transactionResult; CancellationResult *cancellationResult;
                 GiftCardReservationResult *giftCardReservationResult; } LastTransactionResult;
typedef struct { i32 status; i64 amount; i32 currency; CardData cardData; } BalanceInquiryResult;
typedef struct { i32 status; char *customerReceipt; } PinChangeResult;
typedef struct { i32 success; char *merchantId, *terminalId, *merchantName, *location, *serialNumber,
                 *errorMessage; } TerminalActivationResult;
typedef struct { i32 success; char *errorMessage; } TerminalUpdateResult;
typedef struct { TransactionParams transactionParams; CardData cardData; } IntermediateTransactionResult;
typedef struct { i64 amount; char *merchantOption; } MutableDualTransactionParams;
typedef struct { int (*abort)(void *ctx); } TransactionRuntime;
typedef struct {
    int (*onTransactionStarted)(void *ctx, void *handler, TransactionRuntime runtime);
    int (*onTransactionStatus)(void *ctx, void *handler, i32 status);
    int (*onDualProcessing)(void *ctx, void *handler, IntermediateTransactionResult *intermediate,
                            MutableDualTransactionParams *mutableParams);
} TransactionHandler;
typedef void (*LogFn)(void *logCtx, i32 level, const char *message);

#define MAX_ACCOUNTS 16
#define MAX_JOURNAL 256
#define DEFAULT_PAN "4000123412341234"
#define DEFAULT_BALANCE 100000
#define DEFAULT_CURRENCY 978

typedef struct { char pan[20]; i64 balance; i32 currency; i32 capture; char loyalty[64]; } Account;
typedef struct { char tid[12]; char *ecrTransactionId; int account; i64 debit; i32 currency; int cancelled; } JournalEntry;
enum { OP_NONE, OP_TRANSACTION, OP_CARD_DATA, OP_PIN_CHANGE, OP_OTHER };
enum { LAST_NONE, LAST_TRANSACTION, LAST_CANCELLATION, LAST_GIFT_CARD };
enum { CARD_READ, CARD_ABORTED, CARD_TIMEOUT };

typedef struct {
    LogFn log;
    void *logCtx;
    pthread_mutex_t lock;
    pthread_cond_t changed;
    int open, activated, op, abortRequested;
    EcrConfiguration ecr;
    PoiConfiguration poi;
    Account accounts[MAX_ACCOUNTS];
    int accountCount, presented; /* presented: index of the presented card's account, or -1 */
    JournalEntry journal[MAX_JOURNAL];
    int journalCount;
    unsigned sequence;
    int lastKind;
    TransactionResult lastTransaction;
    CancellationResult lastCancellation;
    GiftCardReservationResult lastGiftCard;
} Ctx;

/* ---- memory, strings, logging ---- */

void *EcrDrv_malloc(size_t size) { return malloc(size); }
void EcrDrv_free(void *ptr) { free(ptr); }

static char *sdup(const char *s) { return s ? strdup(s) : NULL; }

static char *sformat(const char *fmt, ...)
{
    va_list ap;
    char *s = NULL;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    va_end(ap);
    return s;
}

static void logf_(Ctx *c, int level, const char *fmt, ...)
{
    char line[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line, fmt, ap);
    va_end(ap);
    if (c->log) c->log(c->logCtx, level, line);
}

static int fail(Ctx *c, const char *call, int error)
{
    static const char *names[] = { [INTERNAL_ERROR] = "InternalError", [PARAM_IS_NULL] = "ParamIsNull",
        [TRANSPORT_CONNECT_FAILURE] = "TransportConnectFailure", [TRANSPORT_RECEIVE_TIMEOUT] = "TransportReceiveTimeout",
        [POI_IS_BUSY] = "PoiIsBusy", [DRIVER_NOT_OPEN] = "DriverNotOpen", [MESSAGE_FORMAT_ERROR] = "MessageFormatError",
        [INVALID_CALL] = "InvalidCall" };
    logf_(c, LOG_ERROR, "%s: error %d (%s)", call, error, names[error]);
    return error;
}

static uint32_t hash(uint32_t h, const char *s)
{
    for (h = h ? h : 2166136261u; s && *s; s++) h = (h ^ (unsigned char)*s) * 16777619u;
    return h;
}

static const char *nz(const char *s) { return s ? s : ""; }

/* ---- deep copies and release of the result structs ---- */

static void copy_params(TransactionParams *d, const TransactionParams *s)
{
    *d = *s;
    d->ecrTransactionId = sdup(s->ecrTransactionId);
    d->transactionReference = sdup(s->transactionReference);
    d->cashierId = sdup(s->cashierId);
    d->merchantOption = sdup(s->merchantOption);
}

static void free_params(TransactionParams *p)
{
    free(p->ecrTransactionId); free(p->transactionReference); free(p->cashierId); free(p->merchantOption);
}

static void copy_card(CardData *d, const CardData *s)
{
    *d = *s;
    d->extractedPan = sdup(s->extractedPan); d->panSequenceNumber = sdup(s->panSequenceNumber);
    d->bankId = sdup(s->bankId); d->loyaltyId = sdup(s->loyaltyId);
    d->schema = sdup(s->schema); d->applicationId = sdup(s->applicationId);
}

static void free_card(CardData *d)
{
    free(d->extractedPan); free(d->panSequenceNumber); free(d->bankId); free(d->loyaltyId);
    free(d->schema); free(d->applicationId);
}

static void copy_transaction(TransactionResult *d, const TransactionResult *s)
{
    *d = *s;
    copy_params(&d->finalTransactionParams, &s->finalTransactionParams);
    copy_card(&d->cardData, &s->cardData);
    d->terminalTransactionId = sdup(s->terminalTransactionId); d->responseCode = sdup(s->responseCode);
    d->authorizationCode = sdup(s->authorizationCode); d->cashierReceipt = sdup(s->cashierReceipt);
    d->customerReceipt = sdup(s->customerReceipt); d->privateData = sdup(s->privateData);
    d->issuerOption = sdup(s->issuerOption); d->parBank = sdup(s->parBank);
    d->merchantId = sdup(s->merchantId); d->terminalId = sdup(s->terminalId);
}

static void free_transaction(TransactionResult *r)
{
    free_params(&r->finalTransactionParams);
    free_card(&r->cardData);
    free(r->terminalTransactionId); free(r->responseCode); free(r->authorizationCode); free(r->cashierReceipt);
    free(r->customerReceipt); free(r->privateData); free(r->issuerOption); free(r->parBank);
    free(r->merchantId); free(r->terminalId);
}

static void copy_cancellation(CancellationResult *d, const CancellationResult *s)
{
    const CancellationParams *sp = &s->cancellationParams;
    *d = *s;
    d->cancellationParams.ecrTransactionId = sdup(sp->ecrTransactionId);
    d->cancellationParams.terminalTransactionId = sdup(sp->terminalTransactionId);
    d->cancellationParams.cashierId = sdup(sp->cashierId);
    if (sp->checkParams) {
        d->cancellationParams.checkParams = malloc(sizeof(CheckParams));
        d->cancellationParams.checkParams->checkTrack = sdup(sp->checkParams->checkTrack);
        d->cancellationParams.checkParams->rlmcCode = sdup(sp->checkParams->rlmcCode);
    }
    d->cashierReceipt = sdup(s->cashierReceipt);
    d->customerReceipt = sdup(s->customerReceipt);
}

static void free_cancellation(CancellationResult *r)
{
    CancellationParams *p = &r->cancellationParams;
    free(p->ecrTransactionId); free(p->terminalTransactionId); free(p->cashierId);
    if (p->checkParams) { free(p->checkParams->checkTrack); free(p->checkParams->rlmcCode); free(p->checkParams); }
    free(r->cashierReceipt); free(r->customerReceipt);
}

static void copy_gift_card(GiftCardReservationResult *d, const GiftCardReservationResult *s)
{
    *d = *s;
    d->merchantId = sdup(s->merchantId); d->euronetReference = sdup(s->euronetReference);
    d->providerReference = sdup(s->providerReference); d->validityDate = sdup(s->validityDate);
    d->ecrTransactionId = sdup(s->ecrTransactionId); d->terminalTransactionId = sdup(s->terminalTransactionId);
    d->cashierReceipt = sdup(s->cashierReceipt); d->customerReceipt = sdup(s->customerReceipt);
}

static void free_gift_card(GiftCardReservationResult *r)
{
    free(r->merchantId); free(r->euronetReference); free(r->providerReference); free(r->validityDate);
    free(r->ecrTransactionId); free(r->terminalTransactionId); free(r->cashierReceipt); free(r->customerReceipt);
}

static void forget_last(Ctx *c)
{
    if (c->lastKind == LAST_TRANSACTION) free_transaction(&c->lastTransaction);
    if (c->lastKind == LAST_CANCELLATION) free_cancellation(&c->lastCancellation);
    if (c->lastKind == LAST_GIFT_CARD) free_gift_card(&c->lastGiftCard);
    c->lastKind = LAST_NONE;
}

static void free_configuration(Ctx *c)
{
    EcrConfiguration *e = &c->ecr;
    free(e->ecrId); free(e->poiId); free(e->cashierId); free(e->providerId); free(e->appName);
    free(e->version); free(e->componentDescription); free(e->operatorLanguage);
    free(c->poi.address);
    memset(&c->ecr, 0, sizeof c->ecr);
    memset(&c->poi, 0, sizeof c->poi);
}

/* ---- operations: one at a time ---- */

static int check_open(Ctx *c, const char *call)
{
    pthread_mutex_lock(&c->lock);
    int open = c->open;
    pthread_mutex_unlock(&c->lock);
    return open ? NO_ERROR : fail(c, call, DRIVER_NOT_OPEN);
}

static int begin(Ctx *c, int op, const char *call)
{
    int error = NO_ERROR;
    pthread_mutex_lock(&c->lock);
    if (!c->open) error = DRIVER_NOT_OPEN;
    else if (c->op != OP_NONE) error = POI_IS_BUSY;
    else { c->op = op; c->abortRequested = 0; }
    pthread_mutex_unlock(&c->lock);
    return error ? fail(c, call, error) : NO_ERROR;
}

static void end(Ctx *c)
{
    pthread_mutex_lock(&c->lock);
    c->op = OP_NONE;
    pthread_mutex_unlock(&c->lock);
}

static int aborted(Ctx *c)
{
    pthread_mutex_lock(&c->lock);
    int a = c->abortRequested;
    pthread_mutex_unlock(&c->lock);
    return a;
}

static int request_abort(Ctx *c, int op, const char *call)
{
    int error = check_open(c, call);
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    int running = c->op == op;
    if (running) { c->abortRequested = 1; pthread_cond_broadcast(&c->changed); }
    pthread_mutex_unlock(&c->lock);
    logf_(c, running ? LOG_INFO : LOG_WARNING, "%s: %s", call, running ? "abort requested" : "nothing to abort");
    return NO_ERROR;
}

static void next_id(Ctx *c, char *tid)
{
    pthread_mutex_lock(&c->lock);
    snprintf(tid, 12, "%06u", ++c->sequence);
    pthread_mutex_unlock(&c->lock);
}

/* ---- cards and accounts ---- */

static const char *scheme(const char *pan)
{
    if (pan[0] == '4') return "VISA";
    if (pan[0] == '5' || (pan[0] == '2' && pan[1] >= '2' && pan[1] <= '7')) return "MASTERCARD";
    if (pan[0] == '3' && (pan[1] == '4' || pan[1] == '7')) return "AMEX";
    return "OTHER";
}

static const char *application_id(const char *pan)
{
    const char *s = scheme(pan);
    if (!strcmp(s, "VISA")) return "A0000000031010";
    if (!strcmp(s, "MASTERCARD")) return "A0000000041010";
    if (!strcmp(s, "AMEX")) return "A00000002501";
    return NULL;
}

static char *masked(const char *pan)
{
    size_t n = strlen(pan);
    char *m = strdup(pan);
    for (size_t i = 6; i + 4 < n; i++) m[i] = '*';
    return m;
}

/* Under the lock: the presented card as the terminal reads it. */
static void read_card(const Ctx *c, CardData *d)
{
    const Account *a = &c->accounts[c->presented];
    memset(d, 0, sizeof *d);
    d->cardCapture = a->capture;
    d->extractedPan = masked(a->pan);
    d->bankId = strndup(a->pan, 6);
    d->loyaltyId = a->loyalty[0] ? strdup(a->loyalty) : NULL;
    d->schema = strdup(scheme(a->pan));
    d->applicationId = sdup(application_id(a->pan));
}

/* Waits for a presented card, the abort of the operation or tc1 milliseconds. */
static int wait_for_card(Ctx *c, const char *call, CardData *card, int *account)
{
    struct timespec deadline;
    int timedOut = 0;
    pthread_mutex_lock(&c->lock);
    int tc1 = c->poi.tc1;
    if (c->presented < 0 && !c->abortRequested) {
        pthread_mutex_unlock(&c->lock);
        logf_(c, LOG_INFO, "%s: waiting for a card", call);
        pthread_mutex_lock(&c->lock);
    }
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += tc1 / 1000;
    deadline.tv_nsec += (long)(tc1 % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) { deadline.tv_sec++; deadline.tv_nsec -= 1000000000L; }
    while (c->presented < 0 && !c->abortRequested && !timedOut) {
        if (tc1 > 0) timedOut = pthread_cond_timedwait(&c->changed, &c->lock, &deadline) != 0;
        else pthread_cond_wait(&c->changed, &c->lock);
    }
    int outcome = c->abortRequested ? CARD_ABORTED : c->presented >= 0 ? CARD_READ : CARD_TIMEOUT;
    if (outcome == CARD_READ) { read_card(c, card); *account = c->presented; }
    pthread_mutex_unlock(&c->lock);
    return outcome;
}

static int find_account(Ctx *c, const char *pan)
{
    for (int i = 0; i < c->accountCount; i++)
        if (!strcmp(c->accounts[i].pan, pan)) return i;
    return -1;
}

/* ---- receipts ---- */

static void amount_line(FILE *f, const char *label, i64 amount, i32 currency)
{
    i64 a = amount < 0 ? -amount : amount;
    fprintf(f, "%-10s %s%lld.%02lld %03d\n", label, amount < 0 ? "-" : "", (long long)(a / 100), (long long)(a % 100), currency);
}

static void header(FILE *f, const Ctx *c, const char *title)
{
    fprintf(f, "%s\nMERCHANT %s TERMINAL %s\n%s\n", nz(c->ecr.appName), nz(c->ecr.providerId), nz(c->ecr.poiId), title);
}

static char *transaction_receipt(const Ctx *c, const TransactionResult *r, const char *copy)
{
    static const char *types[] = { "PURCHASE", "REFUND", "CASH ADVANCE", "PRE-AUTHORISATION", "PRE-AUTHORISATION COMPLETION" };
    const TransactionParams *p = &r->finalTransactionParams;
    char *text = NULL;
    size_t size;
    FILE *f = open_memstream(&text, &size);
    header(f, c, types[p->type >= PURCHASE && p->type <= PRE_AUTHORISATION_COMPLETION ? p->type : PURCHASE]);
    fprintf(f, "%s %s\n", nz(r->cardData.schema), nz(r->cardData.extractedPan));
    amount_line(f, "AMOUNT", p->amount, p->currency);
    if (p->amountTip) amount_line(f, "TIP", p->amountTip, p->currency);
    if (p->amountCashback) amount_line(f, "CASHBACK", p->amountCashback, p->currency);
    amount_line(f, "TOTAL", p->amount + p->amountTip + p->amountCashback, p->currency);
    if (p->merchantOption) fprintf(f, "OPTION %s\n", p->merchantOption);
    fprintf(f, "TRANSACTION %s\n", nz(r->terminalTransactionId));
    if (r->status == STATUS_OK) fprintf(f, "AUTH %s\nAPPROVED\n", r->authorizationCode);
    else fprintf(f, "DECLINED %s\n", r->responseCode);
    fprintf(f, "%s COPY\n", copy);
    fclose(f);
    return text;
}

/* ---- the exported functions ---- */

void *EcrDrv_new(LogFn log, void *logCtx)
{
    Ctx *c = calloc(1, sizeof(Ctx));
    c->log = log;
    c->logCtx = logCtx;
    pthread_mutex_init(&c->lock, NULL);
    pthread_cond_init(&c->changed, NULL);
    c->presented = 0;
    c->accountCount = 1;
    strcpy(c->accounts[0].pan, DEFAULT_PAN);
    c->accounts[0].balance = DEFAULT_BALANCE;
    c->accounts[0].currency = DEFAULT_CURRENCY;
    logf_(c, LOG_INFO, "new: driver core %s (stand-in), API version %d", ECRDRV_CORE_VERSION, ECRDRV_API_VERSION);
    return c;
}

/* Logs nothing: it runs from the Driver's finalizer too. */
void EcrDrv_destroy(void *ctx)
{
    Ctx *c = ctx;
    free_configuration(c);
    forget_last(c);
    for (int i = 0; i < c->journalCount; i++) free(c->journal[i].ecrTransactionId);
    pthread_cond_destroy(&c->changed);
    pthread_mutex_destroy(&c->lock);
    free(c);
}

int EcrDrv_getApiVersion(void) { return ECRDRV_API_VERSION; }

const char *EcrDrv_getVersion(void) { return ECRDRV_CORE_VERSION; }

int EcrDrv_Open(void *ctx, const EcrConfiguration *ecr, const PoiConfiguration *poi)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "open: ecrId=%s address=%s", ecr ? nz(ecr->ecrId) : "", poi ? nz(poi->address) : "");
    if (!ecr || !poi || !ecr->ecrId || !poi->address) return fail(c, "open", PARAM_IS_NULL);
    const char *colon = strrchr(poi->address, ':');
    char *end = NULL;
    long port = colon ? strtol(colon + 1, &end, 10) : 0;
    if (!colon || colon == poi->address || end == colon + 1 || *end || port < 1 || port > 65535)
        return fail(c, "open", TRANSPORT_CONNECT_FAILURE);
    int error = NO_ERROR;
    pthread_mutex_lock(&c->lock);
    if (c->open) error = c->op != OP_NONE ? POI_IS_BUSY : INVALID_CALL;
    else {
        c->ecr = *ecr;
        c->ecr.ecrId = sdup(ecr->ecrId); c->ecr.poiId = sdup(ecr->poiId); c->ecr.cashierId = sdup(ecr->cashierId);
        c->ecr.providerId = sdup(ecr->providerId); c->ecr.appName = sdup(ecr->appName);
        c->ecr.version = sdup(ecr->version); c->ecr.componentDescription = sdup(ecr->componentDescription);
        c->ecr.operatorLanguage = sdup(ecr->operatorLanguage);
        c->poi = *poi;
        c->poi.address = sdup(poi->address);
        c->open = 1;
    }
    pthread_mutex_unlock(&c->lock);
    if (error) return fail(c, "open", error);
    logf_(c, LOG_INFO, "open: terminal %s at %s", nz(ecr->poiId), poi->address);
    return NO_ERROR;
}

int EcrDrv_Close(void *ctx)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "close");
    int error = begin(c, OP_OTHER, "close");
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    free_configuration(c);
    c->open = 0;
    c->op = OP_NONE;
    pthread_mutex_unlock(&c->lock);
    return NO_ERROR;
}

static char *serial_number(const Ctx *c) { return sformat("SN%08X", hash(0, c->poi.address)); }

int EcrDrv_TestConnection(void *ctx, TerminalStatus *status)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "testConnection");
    if (!status) return fail(c, "testConnection", PARAM_IS_NULL);
    int error = begin(c, OP_OTHER, "testConnection");
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    status->generalStatus = STATUS_OK;
    status->serialNumber = serial_number(c);
    status->pendingTransactions = 0;
    for (int i = 0; i < c->journalCount; i++) status->pendingTransactions += !c->journal[i].cancelled;
    status->storeCode = sdup(c->ecr.ecrId);
    pthread_mutex_unlock(&c->lock);
    end(c);
    logf_(c, LOG_INFO, "testConnection: serial %s, %d pending", status->serialNumber, status->pendingTransactions);
    return NO_ERROR;
}

static void remember_transaction(Ctx *c, const TransactionResult *r)
{
    pthread_mutex_lock(&c->lock);
    forget_last(c);
    copy_transaction(&c->lastTransaction, r);
    c->lastKind = LAST_TRANSACTION;
    pthread_mutex_unlock(&c->lock);
}

static void journal_add(Ctx *c, const TransactionResult *r, int account, i64 debit)
{
    if (c->journalCount == MAX_JOURNAL) {
        free(c->journal[0].ecrTransactionId);
        memmove(c->journal, c->journal + 1, sizeof(JournalEntry) * (MAX_JOURNAL - 1));
        c->journalCount--;
    }
    JournalEntry *e = &c->journal[c->journalCount++];
    snprintf(e->tid, sizeof e->tid, "%s", r->terminalTransactionId);
    e->ecrTransactionId = sdup(r->finalTransactionParams.ecrTransactionId);
    e->account = account;
    e->debit = debit;
    e->currency = r->finalTransactionParams.currency;
    e->cancelled = 0;
}

/* Under the lock: debits or credits the account and fills the outcome of an authorised run. */
static void authorise(Ctx *c, TransactionResult *r, int account)
{
    TransactionParams *p = &r->finalTransactionParams;
    Account *a = &c->accounts[account];
    i64 total = p->amount + p->amountTip + p->amountCashback;
    i64 debit = p->type == REFUND ? -total : p->type == PRE_AUTHORISATION ? 0 : total;
    if (debit > a->balance) {
        r->status = STATUS_NOK;
        r->responseCode = strdup("51");
        return;
    }
    a->balance -= debit;
    r->status = STATUS_OK;
    r->responseCode = strdup("00");
    r->authorizationCode = sformat("%06u", hash(hash(0, r->terminalTransactionId), a->pan) % 1000000u);
    r->dccDetails.dccOffered = p->currency != a->currency;
    r->dccDetails.dccCurrency = r->dccDetails.dccOffered ? a->currency : 0;
    r->signatureRequired = a->capture == CAPTURE_MAGNETIC_STRIPE;
    journal_add(c, r, account, debit);
}

static void status_(Ctx *c, const TransactionHandler *h, void *handler, i32 status)
{
    if (!aborted(c)) h->onTransactionStatus(c, handler, status);
}

static int runtime_abort(void *ctx);

int EcrDrv_ProcessTransaction(void *ctx, const TransactionParams *p, const TransactionHandler *h, void *handler,
                              TransactionResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "processTransaction: type %d, mode %d, amount %lld, currency %d", p ? p->type : -1,
          p ? p->mode : -1, p ? (long long)p->amount : 0LL, p ? p->currency : 0);
    if (!p || !h || !r) return fail(c, "processTransaction", PARAM_IS_NULL);
    int error = begin(c, OP_TRANSACTION, "processTransaction");
    if (error) return error;
    TransactionRuntime runtime = { runtime_abort };
    h->onTransactionStarted(c, handler, runtime);
    copy_params(&r->finalTransactionParams, p);
    int account = -1, outcome = CARD_ABORTED;
    status_(c, h, handler, WAITING_FOR_CARD);
    if (!aborted(c)) outcome = wait_for_card(c, "processTransaction", &r->cardData, &account);
    if (outcome == CARD_TIMEOUT) {
        free_params(&r->finalTransactionParams);
        memset(r, 0, sizeof *r);
        end(c);
        return fail(c, "processTransaction", TRANSPORT_RECEIVE_TIMEOUT);
    }
    status_(c, h, handler, APPLICATION_SELECTION);
    if (r->cardData.cardCapture == CAPTURE_CHIP) status_(c, h, handler, PIN_REQUIRED);
    if (p->mode == MODE_DUAL && !aborted(c)) {
        IntermediateTransactionResult intermediate = { r->finalTransactionParams, r->cardData };
        MutableDualTransactionParams mutableParams = { r->finalTransactionParams.amount, r->finalTransactionParams.merchantOption };
        h->onDualProcessing(c, handler, &intermediate, &mutableParams);
        r->finalTransactionParams.amount = mutableParams.amount;
        if (mutableParams.merchantOption != r->finalTransactionParams.merchantOption) {
            free(r->finalTransactionParams.merchantOption);
            r->finalTransactionParams.merchantOption = mutableParams.merchantOption;
        }
    }
    status_(c, h, handler, BANK_AUTHORIZATION);
    char tid[12];
    next_id(c, tid);
    r->terminalTransactionId = strdup(tid);
    r->merchantId = sdup(c->ecr.providerId);
    r->terminalId = sdup(c->ecr.poiId);
    pthread_mutex_lock(&c->lock);
    int stopped = c->abortRequested;
    if (stopped) {
        r->status = STATUS_NOK;
        r->responseCode = strdup("17");
    } else {
        authorise(c, r, account);
    }
    pthread_mutex_unlock(&c->lock);
    if (!stopped) {
        r->cashierReceipt = transaction_receipt(c, r, "CASHIER");
        r->customerReceipt = transaction_receipt(c, r, "CUSTOMER");
    }
    remember_transaction(c, r);
    end(c);
    logf_(c, LOG_INFO, "processTransaction: transaction %s, status %s, response code %s", tid,
          r->status == STATUS_OK ? "OK" : "NOK", r->responseCode);
    return NO_ERROR;
}

int EcrDrv_abortProcessingTransaction(void *ctx)
{
    return request_abort(ctx, OP_TRANSACTION, "abortProcessingTransaction");
}

static int runtime_abort(void *ctx)
{
    return request_abort(ctx, OP_TRANSACTION, "runtime abort");
}

int EcrDrv_processCheckTransaction(void *ctx, const TransactionParams *p, const CheckParams *check, TransactionResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "processCheckTransaction: currency %d", p ? p->currency : 0);
    if (!p || !check || !r) return fail(c, "processCheckTransaction", PARAM_IS_NULL);
    int error = begin(c, OP_TRANSACTION, "processCheckTransaction");
    if (error) return error;
    char tid[12];
    next_id(c, tid);
    r->finalTransactionParams.currency = p->currency;
    r->terminalTransactionId = strdup(tid);
    r->status = STATUS_OK;
    r->responseCode = strdup("00");
    r->privateData = sformat("%03u", hash(hash(hash(0, check->checkTrack), "|"), check->rlmcCode) % 1000u);
    r->merchantId = sdup(c->ecr.providerId);
    r->terminalId = sdup(c->ecr.poiId);
    remember_transaction(c, r);
    end(c);
    logf_(c, LOG_INFO, "processCheckTransaction: transaction %s, code %s", tid, r->privateData);
    return NO_ERROR;
}

int EcrDrv_getLastTransaction(void *ctx, LastTransactionResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "getLastTransaction");
    if (!r) return fail(c, "getLastTransaction", PARAM_IS_NULL);
    int error = check_open(c, "getLastTransaction");
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    r->lastTransactionState = c->op != OP_NONE ? LAST_IN_PROGRESS : c->lastKind == LAST_NONE ? LAST_NOT_FOUND : LAST_FINISHED;
    if (r->lastTransactionState == LAST_FINISHED) {
        if (c->lastKind == LAST_TRANSACTION)
            copy_transaction(r->transactionResult = malloc(sizeof(TransactionResult)), &c->lastTransaction);
        if (c->lastKind == LAST_CANCELLATION)
            copy_cancellation(r->cancellationResult = malloc(sizeof(CancellationResult)), &c->lastCancellation);
        if (c->lastKind == LAST_GIFT_CARD)
            copy_gift_card(r->giftCardReservationResult = malloc(sizeof(GiftCardReservationResult)), &c->lastGiftCard);
    }
    pthread_mutex_unlock(&c->lock);
    logf_(c, LOG_INFO, "getLastTransaction: state %d", r->lastTransactionState);
    return NO_ERROR;
}

int EcrDrv_balanceInquiry(void *ctx, const char *accountId, BalanceInquiryResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "balanceInquiry: account %s", accountId ? accountId : "(default)");
    if (!r) return fail(c, "balanceInquiry", PARAM_IS_NULL);
    int error = begin(c, OP_OTHER, "balanceInquiry");
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    r->status = STATUS_NOK;
    if (c->presented >= 0 && (!accountId || !strcmp(accountId, c->accounts[c->presented].pan))) {
        r->status = STATUS_OK;
        r->amount = c->accounts[c->presented].balance;
        r->currency = c->accounts[c->presented].currency;
        read_card(c, &r->cardData);
    }
    pthread_mutex_unlock(&c->lock);
    end(c);
    logf_(c, r->status == STATUS_OK ? LOG_INFO : LOG_WARNING, "balanceInquiry: %s", r->status == STATUS_OK ? "OK" : "unknown account");
    return NO_ERROR;
}

int EcrDrv_getCardData(void *ctx, CardData *card)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "getCardData");
    if (!card) return fail(c, "getCardData", PARAM_IS_NULL);
    int error = begin(c, OP_CARD_DATA, "getCardData");
    if (error) return error;
    int account;
    int outcome = wait_for_card(c, "getCardData", card, &account);
    end(c);
    if (outcome == CARD_TIMEOUT) return fail(c, "getCardData", TRANSPORT_RECEIVE_TIMEOUT);
    logf_(c, LOG_INFO, "getCardData: %s", outcome == CARD_READ ? card->extractedPan : "aborted");
    return NO_ERROR;
}

int EcrDrv_abortGettingCardData(void *ctx)
{
    return request_abort(ctx, OP_CARD_DATA, "abortGettingCardData");
}

int EcrDrv_pinChange(void *ctx, PinChangeResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "pinChange");
    if (!r) return fail(c, "pinChange", PARAM_IS_NULL);
    int error = begin(c, OP_PIN_CHANGE, "pinChange");
    if (error) return error;
    CardData card;
    int account;
    int outcome = wait_for_card(c, "pinChange", &card, &account);
    end(c);
    if (outcome == CARD_TIMEOUT) return fail(c, "pinChange", TRANSPORT_RECEIVE_TIMEOUT);
    r->status = outcome == CARD_READ ? STATUS_OK : STATUS_NOK;
    if (outcome == CARD_READ) {
        char *text = NULL;
        size_t size;
        FILE *f = open_memstream(&text, &size);
        header(f, c, "PIN CHANGE");
        fprintf(f, "%s %s\nPIN CHANGED\nCUSTOMER COPY\n", card.schema, card.extractedPan);
        fclose(f);
        r->customerReceipt = text;
        free_card(&card);
    }
    logf_(c, LOG_INFO, "pinChange: %s", outcome == CARD_READ ? "PIN changed" : "aborted");
    return NO_ERROR;
}

int EcrDrv_abortPinChange(void *ctx)
{
    return request_abort(ctx, OP_PIN_CHANGE, "abortPinChange");
}

static int same(const char *given, const char *known) { return !given || (known && !strcmp(given, known)); }

int EcrDrv_transactionCancellation(void *ctx, const CancellationParams *p, CancellationResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "transactionCancellation: terminalTransactionId %s, ecrTransactionId %s",
          p ? nz(p->terminalTransactionId) : "", p ? nz(p->ecrTransactionId) : "");
    if (!p || !r) return fail(c, "transactionCancellation", PARAM_IS_NULL);
    int error = begin(c, OP_OTHER, "transactionCancellation");
    if (error) return error;
    CancellationResult echo = { *p, STATUS_NOK, NULL, NULL };
    copy_cancellation(r, &echo);
    pthread_mutex_lock(&c->lock);
    JournalEntry *found = NULL;
    for (int i = c->journalCount - 1; i >= 0 && !found && (p->terminalTransactionId || p->ecrTransactionId); i--)
        if (same(p->terminalTransactionId, c->journal[i].tid) && same(p->ecrTransactionId, c->journal[i].ecrTransactionId))
            found = &c->journal[i];
    if (found && !found->cancelled) {
        found->cancelled = 1;
        c->accounts[found->account].balance += found->debit;
        r->status = STATUS_OK;
        for (int copy = 0; copy < 2; copy++) {
            char *text = NULL;
            size_t size;
            FILE *f = open_memstream(&text, &size);
            header(f, c, "CANCELLATION");
            fprintf(f, "TRANSACTION %s\n", found->tid);
            amount_line(f, "AMOUNT", -found->debit, found->currency);
            fprintf(f, "%s COPY\n", copy ? "CUSTOMER" : "CASHIER");
            fclose(f);
            *(copy ? &r->customerReceipt : &r->cashierReceipt) = text;
        }
    }
    forget_last(c);
    copy_cancellation(&c->lastCancellation, r);
    c->lastKind = LAST_CANCELLATION;
    pthread_mutex_unlock(&c->lock);
    end(c);
    logf_(c, r->status == STATUS_OK ? LOG_INFO : LOG_WARNING, "transactionCancellation: %s",
          r->status == STATUS_OK ? "cancelled" : found ? "already cancelled" : "transaction not found");
    return NO_ERROR;
}

int EcrDrv_activateTerminal(void *ctx, int timeout, TerminalActivationResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "activateTerminal: timeout %d", timeout);
    if (!r) return fail(c, "activateTerminal", PARAM_IS_NULL);
    int error = begin(c, OP_OTHER, "activateTerminal");
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    c->activated = 1;
    r->success = 1;
    r->merchantId = sdup(c->ecr.providerId);
    r->terminalId = sdup(c->ecr.poiId);
    r->merchantName = sdup(c->ecr.appName);
    r->location = sdup(c->poi.address);
    r->serialNumber = serial_number(c);
    pthread_mutex_unlock(&c->lock);
    end(c);
    logf_(c, LOG_INFO, "activateTerminal: terminal %s activated", nz(r->terminalId));
    return NO_ERROR;
}

int EcrDrv_updateTerminal(void *ctx, int timeout, TerminalUpdateResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "updateTerminal: timeout %d", timeout);
    if (!r) return fail(c, "updateTerminal", PARAM_IS_NULL);
    int error = begin(c, OP_OTHER, "updateTerminal");
    if (error) return error;
    pthread_mutex_lock(&c->lock);
    r->success = c->activated;
    r->errorMessage = c->activated ? NULL : strdup("The terminal is not activated");
    pthread_mutex_unlock(&c->lock);
    end(c);
    logf_(c, r->success ? LOG_INFO : LOG_WARNING, "updateTerminal: %s", r->success ? "updated" : r->errorMessage);
    return NO_ERROR;
}

int EcrDrv_giftCardReservation(void *ctx, const GiftCardReservationParams *p, GiftCardReservationResult *r)
{
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "giftCardReservation: amount %lld, currency %d", p ? (long long)p->amount : 0LL, p ? p->currency : 0);
    if (!p || !r) return fail(c, "giftCardReservation", PARAM_IS_NULL);
    int error = begin(c, OP_OTHER, "giftCardReservation");
    if (error) return error;
    r->amount = p->amount;
    r->currency = p->currency;
    r->ecrTransactionId = sdup(p->ecrTransactionId);
    r->merchantId = sdup(c->ecr.providerId);
    r->status = p->cardId1 && p->cardId1[0] ? STATUS_OK : STATUS_NOK;
    if (r->status == STATUS_OK) {
        char tid[12], date[16];
        next_id(c, tid);
        uint32_t cards = hash(hash(hash(0, p->cardId1), "|"), p->cardId2);
        r->terminalTransactionId = strdup(tid);
        r->euronetReference = sformat("EN%s%04X", tid, cards & 0xFFFFu);
        r->providerReference = sformat("PR%08X", hash(hash(cards, nz(p->productType)), tid));
        time_t validity = time(NULL) + 365L * 24 * 3600;
        struct tm day;
        strftime(date, sizeof date, "%Y-%m-%d", gmtime_r(&validity, &day));
        r->validityDate = strdup(date);
        for (int copy = 0; copy < 2; copy++) {
            char *text = NULL;
            size_t size;
            FILE *f = open_memstream(&text, &size);
            header(f, c, "GIFT CARD RESERVATION");
            fprintf(f, "CARD %s\n", p->cardId1);
            amount_line(f, "AMOUNT", p->amount, p->currency);
            fprintf(f, "REFERENCE %s\nVALID UNTIL %s\n%s COPY\n", r->euronetReference, date, copy ? "CUSTOMER" : "CASHIER");
            fclose(f);
            *(copy ? &r->customerReceipt : &r->cashierReceipt) = text;
        }
    }
    pthread_mutex_lock(&c->lock);
    forget_last(c);
    copy_gift_card(&c->lastGiftCard, r);
    c->lastKind = LAST_GIFT_CARD;
    pthread_mutex_unlock(&c->lock);
    end(c);
    logf_(c, r->status == STATUS_OK ? LOG_INFO : LOG_WARNING, "giftCardReservation: %s",
          r->status == STATUS_OK ? r->euronetReference : "no card id");
    return NO_ERROR;
}

static int parse_number(const char *s, long long *value)
{
    char *end = NULL;
    *value = strtoll(s, &end, 10);
    return *s && !*end;
}

int EcrDrv_setDiagnosticOptions(void *ctx, const char *options)
{
    static const char *captures[] = { "Chip", "Contactless", "MagneticStripe", "TapPhone", "Other" };
    Ctx *c = ctx;
    logf_(c, LOG_INFO, "setDiagnosticOptions: %s", options ? options : "(null)");
    if (!options) return fail(c, "setDiagnosticOptions", PARAM_IS_NULL);
    char pan[20] = DEFAULT_PAN, loyalty[64] = "";
    long long balance = 0, currency = DEFAULT_CURRENCY;
    int capture = CAPTURE_CHIP, none = 0, hasBalance = 0, valid = 1;
    char *copy = strdup(options), *rest = copy, *pair;
    while (valid && (pair = strsep(&rest, ";"))) {
        char *value = strchr(pair, '=');
        if (!*pair) continue;
        if (!value) { valid = 0; break; }
        *value++ = 0;
        size_t n = strlen(value);
        if (!strcmp(pair, "card")) {
            none = !strcmp(value, "none");
            valid = none || (n >= 12 && n <= 19 && strspn(value, "0123456789") == n);
            if (valid && !none) strcpy(pan, value);
        } else if (!strcmp(pair, "balance")) valid = hasBalance = parse_number(value, &balance);
        else if (!strcmp(pair, "currency")) valid = parse_number(value, &currency) && currency >= 0 && currency <= 999;
        else if (!strcmp(pair, "loyalty")) { valid = n < sizeof loyalty; if (valid) strcpy(loyalty, value); }
        else if (!strcmp(pair, "capture")) {
            for (capture = 0; capture < 5 && strcmp(value, captures[capture]); capture++) {}
            valid = capture < 5;
        } else valid = 0;
    }
    free(copy);
    if (!valid) return fail(c, "setDiagnosticOptions", MESSAGE_FORMAT_ERROR);
    pthread_mutex_lock(&c->lock);
    int account = none ? -1 : find_account(c, pan);
    if (!none && account < 0 && c->accountCount < MAX_ACCOUNTS) {
        account = c->accountCount++;
        strcpy(c->accounts[account].pan, pan);
        c->accounts[account].balance = DEFAULT_BALANCE;
    }
    if (account >= 0) {
        Account *a = &c->accounts[account];
        if (hasBalance) a->balance = balance;
        a->currency = (i32)currency;
        a->capture = capture;
        strcpy(a->loyalty, loyalty);
    }
    int full = !none && account < 0;
    if (!full) c->presented = account;
    pthread_cond_broadcast(&c->changed);
    pthread_mutex_unlock(&c->lock);
    if (full) return fail(c, "setDiagnosticOptions", INTERNAL_ERROR);
    logf_(c, LOG_INFO, "setDiagnosticOptions: %s", none ? "no card presented" : "card presented");
    return NO_ERROR;
}
