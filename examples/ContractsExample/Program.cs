// Calls the cloud contracts' rules on values from the command line:
//   <station serial> <current command status> <next command status> <station uid> [expected station uid]
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;
using ZALVORIO.SiloWeightManagement.Configuration.Whitelist;

if (args.Length is < 4 or > 5)
{
    Console.Error.WriteLine("usage: ContractsExample <serial> <current-status> <next-status> <station-uid> [expected-station-uid]");
    return 2;
}

// NormalizeSerial returns an empty string for input it does not treat as a station serial.
var serial = StationIdentity.NormalizeSerial(args[0]);
Console.WriteLine($"Serial {args[0]} -> {(serial.Length == 0 ? "(not a station serial)" : serial)}");
Console.WriteLine($"Remote command {args[1]} -> {args[2]}: {(RemoteCommandRules.CanTransition(args[1], args[2]) ? "allowed" : "refused")}");

// Guid.Parse throws on a malformed UID.
var stationUid = Guid.Parse(args[3]);
// The descriptor is built as Unassigned, with zero, an empty string and the current time, and
// every optional field is null.
var descriptor = new CanonicalOwnershipDescriptor(CanonicalOwnershipDescriptorState.Unassigned, 0, "", DateTime.UtcNow, stationUid,
    null, null, null, null, null, null, null, null, null, null, null, null, null, null);
// The fingerprint is computed over the descriptor first, then stored in a copy made by the with
// expression.
descriptor = descriptor with { DescriptorFingerprint = CanonicalOwnershipDescriptorIntegrity.Fingerprint(descriptor) };
Console.WriteLine($"Ownership descriptor of {stationUid}: {descriptor.DescriptorFingerprint}");
// Without a fifth argument, the descriptor's own UID is expected; Validate returns null when
// valid, otherwise an error text.
var error = CanonicalOwnershipDescriptorIntegrity.Validate(descriptor, args.Length == 5 ? Guid.Parse(args[4]) : stationUid);
Console.WriteLine($"Validation: {error ?? "valid"}");
return 0;
