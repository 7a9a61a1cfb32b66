/*
 * The small sets of outcomes the Ui helpers return and UiText puts into words: a log entry's level,
 * why a typed address or a share name cannot be used, and why a connection attempt failed.
 */
namespace CallaVia.PrintClient.Ui;

/// <summary>How much a log entry matters; the activity view colours warnings and errors.</summary>
public enum LogLevel { Info, Warning, Error }

/// <summary>What ServerAddress.TryNormalize found wrong with a typed address.</summary>
public enum AddressProblem { None, Empty, NotAWebAddress }

/// <summary>What ShareNames.Check found wrong with a share name.</summary>
public enum ShareNameProblem { None, Missing, InUse }

/// <summary>The reason ConnectionFailures.Classify gives for a failed connection.</summary>
public enum ConnectionFailure { Other, ServerNotFound, ServerRefused, TimedOut, NotACallaViaServer, CertificateProblem }
