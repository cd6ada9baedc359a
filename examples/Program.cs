/*
 * Checks for three arguments, opens a driver on the given terminal address, runs one purchase,
 * logs its result and the terminal's last transaction, then closes; exit code 2 means bad usage, 1
 * a status other than OK, 0 success.
 */
using System;
using fr.lanbelio.driver;

// Runs one purchase through the driver: Purchase <host:port> <amount in minor units> <currency>.
if (args.Length != 3)
{
    Console.Error.WriteLine("usage: Purchase <host:port> <amount in minor units> <currency>");
    return 2;
}

using (Driver driver = new Driver(new ConsoleLogger()))
{
    Console.WriteLine("Driver version: " + driver.getVersion());
    driver.open(
        new EcrConfiguration { ecrId = "1", poiId = "1", cashierId = "1", providerId = "Example", appName = "Purchase example" },
        new PoiConfiguration { address = args[0], tc1 = 30000 });

    // The amount and currency are parsed only here, after open, so non-numeric arguments throw
    // before any purchase starts.
    TransactionResult result = driver.processTransaction(
        new TransactionParams { type = TransactionType.Purchase, amount = long.Parse(args[1]), currency = int.Parse(args[2]), ecrTransactionId = "EXAMPLE-1" },
        null);
    DriverLogger.LogTransactionResult(0, result);
    DriverLogger.LogLastTransactionResault(0, driver.getLastTransaction());

    driver.close();
    return result.status == Status.OK ? 0 : 1;
}
