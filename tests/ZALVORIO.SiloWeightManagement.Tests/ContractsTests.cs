/*
 * Exercises the shared contract helpers without disk, network or processes: lifecycle
 * fingerprints, the ownership descriptor's fingerprint and validation, station serial
 * normalization, remote command state rules, JSON wire names, annotation checks and secret
 * redaction in record ToString. Several tests share the same fixtures. At is the one fixed UTC
 * instant. Step and Ack build lifecycle records that differ only in the field under test. Assigned
 * and Unassigned already carry a valid fingerprint, so each theory row can change a single thing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;
using ZALVORIO.SiloWeightManagement.Configuration.Whitelist;

namespace ZALVORIO.SiloWeightManagement.Tests;

public sealed class ContractsTests
{
    /// <summary>
    /// Fixed UTC instant with no sub-second part, so adding up to 9 ticks stays inside the same
    /// microsecond.
    /// </summary>
    private static readonly DateTime At = new(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);

    /// <summary>
    /// Builds a Freeze step for a fixed transition where only issuedAt varies, so the fingerprint
    /// checks can isolate how time is handled.
    /// </summary>
    private static LifecycleDesiredStep Step(DateTime issuedAt) => new(Guid.Parse("11111111-1111-1111-1111-111111111111"), 2, "NormalUnlink",
        LifecycleDesiredStepAction.Freeze, Guid.Empty, 1, Guid.Empty, 1, 1, null, null, null, null, 1, "", issuedAt);

    /// <summary>
    /// Builds a Succeeded Freeze acknowledgement in which only the reported state and error text
    /// vary.
    /// </summary>
    private static LifecycleAcknowledgementRequest Ack(string state, string? error) => new(Guid.Empty, 2, LifecycleDesiredStepAction.Freeze,
        LifecycleAcknowledgementOutcome.Succeeded, state, "ABC", Guid.Empty, 1, Guid.Empty, 1, 1, Guid.Empty, At, error);

    [Fact]
    public void Lifecycle_fingerprints_follow_content_and_normalize_time_and_blanks()
    {
        var step = LifecycleProtocolFingerprint.ComputeStep(Step(At));
        // A fingerprint is 64 uppercase hex digits, which is a 256-bit digest printed in hex.
        Assert.Matches("^[0-9A-F]{64}$", step);
        Assert.Equal(step, LifecycleProtocolFingerprint.ComputeStep(Step(At)));
        // Changing a field, here the action from Freeze to Seal, must change the fingerprint.
        Assert.NotEqual(step, LifecycleProtocolFingerprint.ComputeStep(Step(At) with { Action = LifecycleDesiredStepAction.Seal }));
        // DateTimeKind is ignored: the same ticks marked Unspecified hash like the Utc value.
        Assert.Equal(step, LifecycleProtocolFingerprint.ComputeStep(Step(DateTime.SpecifyKind(At, DateTimeKind.Unspecified))));
        // Time is cut to whole microseconds of 10 ticks each. At plus 9 ticks still falls in At's
        // microsecond and hashes the same, while plus 10 ticks reaches the next microsecond and
        // differs.
        Assert.Equal(step, LifecycleProtocolFingerprint.ComputeStep(Step(At.AddTicks(9))));
        Assert.NotEqual(step, LifecycleProtocolFingerprint.ComputeStep(Step(At.AddTicks(10))));

        var ack = LifecycleProtocolFingerprint.ComputeAcknowledgement(Ack("Frozen", null));
        // State text is trimmed and a whitespace-only error counts as no error, so " Frozen " with
        // "   " equals "Frozen" with null, while a real error "E1" changes the hash.
        Assert.Equal(ack, LifecycleProtocolFingerprint.ComputeAcknowledgement(Ack(" Frozen ", "   ")));
        Assert.NotEqual(ack, LifecycleProtocolFingerprint.ComputeAcknowledgement(Ack("Frozen", "E1")));

        var receipt = new LifecycleFinalSyncReceipt(Guid.Empty, Guid.Empty, Guid.Empty, 1, Guid.Empty, 1, 10, 0, 0, At, "");
        var receiptHash = LifecycleProtocolFingerprint.ComputeFinalSyncReceipt(receipt);
        // The receipt's counters are hashed, so PendingEventCount 0 and 1 give different
        // fingerprints.
        Assert.NotEqual(receiptHash, LifecycleProtocolFingerprint.ComputeFinalSyncReceipt(receipt with { PendingEventCount = 1 }));
        // An acknowledgement's fingerprint also covers a nested final sync receipt, so attaching
        // one changes the hash.
        Assert.NotEqual(ack, LifecycleProtocolFingerprint.ComputeAcknowledgement(Ack("Frozen", null) with { FinalSyncReceipt = receipt with { Fingerprint = receiptHash } }));

        var request = new LifecycleRequestFingerprintInput("Replace", Guid.Empty, null, null, null, null, false, null);
        // Request inputs follow the same rules: a padded TransitionType is trimmed and a blank
        // Reason matches null, but the IsForced flag counts.
        Assert.Equal(LifecycleProtocolFingerprint.ComputeRequest(request), LifecycleProtocolFingerprint.ComputeRequest(request with { TransitionType = " Replace ", Reason = " " }));
        Assert.NotEqual(LifecycleProtocolFingerprint.ComputeRequest(request), LifecycleProtocolFingerprint.ComputeRequest(request with { IsForced = true }));

        // Values must stay separated when hashed; plain concatenation would give "abc" for both
        // calls and collide.
        Assert.NotEqual(LifecycleProtocolFingerprint.HashValues("ab", "c"), LifecycleProtocolFingerprint.HashValues("a", "bc"));
        // Varies only the protocol and weight of a maintenance baseline: protocol padding is
        // trimmed away, while 10 against 10.5 is a real change.
        string Baseline(string protocol, decimal weight) => LoggerMaintenanceBaselineFingerprint.Compute(Guid.Empty, Guid.Empty, Guid.Empty, 1, Guid.Empty, 1, 1, "hw", protocol, weight, At, true, false);
        Assert.Equal(Baseline("modbus", 10m), Baseline(" modbus ", 10m));
        Assert.NotEqual(Baseline("modbus", 10m), Baseline("modbus", 10.5m));
    }

    /// <summary>
    /// Returns a copy holding its freshly computed fingerprint; each fixture meant to pass
    /// validation goes through here after its last change. Re-hashing an already signed value gives
    /// back its own fingerprint, so the stored fingerprint field is not part of the hash.
    /// </summary>
    private static CanonicalOwnershipDescriptor Signed(CanonicalOwnershipDescriptor value)
        => value with { DescriptorFingerprint = CanonicalOwnershipDescriptorIntegrity.Fingerprint(value) };

    /// <summary>
    /// One random station identity per run, shared by the fixtures and the Validate call, so only
    /// rows that replace StationUid mismatch.
    /// </summary>
    private static readonly Guid StationUid = Guid.NewGuid();

    /// <summary>
    /// Fully assigned descriptor with every ownership id, name and number filled in and no
    /// transition.
    /// </summary>
    private static readonly CanonicalOwnershipDescriptor Assigned = Signed(new(CanonicalOwnershipDescriptorState.Assigned, 3, "", At, StationUid,
        Guid.NewGuid(), Guid.NewGuid(), 1, Guid.NewGuid(), 1, false, null, 1, "Acme", 2, "North Plant", 3, "Mill A", 4));

    /// <summary>
    /// Unassigned descriptor whose ownership fields are all null; it passes only while none of them
    /// is set.
    /// </summary>
    private static readonly CanonicalOwnershipDescriptor Unassigned = Signed(new(CanonicalOwnershipDescriptorState.Unassigned, 0, "", At, StationUid,
        null, null, null, null, null, null, null, null, null, null, null, null, null, null));

    /// <summary>
    /// Each row pairs a descriptor with the fault code Validate must return, where null means
    /// valid. Rows are re-signed after their change, so only the named fault remains; the "Mill B"
    /// row is left unsigned, so its stale fingerprint trips the fingerprint check. A transition may
    /// sit on an assigned or unassigned descriptor but needs uid, type and state together, and a
    /// TransitionType without the in-progress state is unexpected.
    /// </summary>
    public static TheoryData<CanonicalOwnershipDescriptor, string?> Descriptors => new()
    {
        { Assigned, null },
        { Unassigned, null },
        { Signed(Unassigned with { State = CanonicalOwnershipDescriptorState.TransitionInProgress, TransitionUid = Guid.NewGuid(), TransitionType = "Replace", TransitionState = "Frozen" }), null },
        { Signed(Assigned with { State = CanonicalOwnershipDescriptorState.TransitionInProgress, TransitionUid = Guid.NewGuid(), TransitionType = "Replace", TransitionState = "Frozen" }), null },
        { Signed(Assigned with { StationUid = Guid.NewGuid() }), "station_identity_mismatch" },
        { Signed(Assigned with { OwnershipRevision = -1 }), "invalid_ownership_revision" },
        { Assigned with { UnitName = "Mill B" }, "invalid_descriptor_fingerprint" },
        { Signed(Assigned with { DeploymentGeneration = 0 }), "incomplete_canonical_ownership" },
        { Signed(Assigned with { PlantName = " " }), "incomplete_canonical_ownership" },
        { Signed(Unassigned with { UnitId = 3 }), "noncanonical_state_contains_ownership" },
        { Signed(Unassigned with { CustomerName = "Acme" }), "noncanonical_state_contains_ownership" },
        { Signed(Unassigned with { State = CanonicalOwnershipDescriptorState.TransitionInProgress, TransitionUid = Guid.NewGuid() }), "incomplete_transition" },
        { Signed(Assigned with { TransitionType = "Replace" }), "unexpected_transition" },
    };

    [Theory]
    [MemberData(nameof(Descriptors))]
    public void Ownership_descriptor_integrity_names_each_fault(CanonicalOwnershipDescriptor descriptor, string? expected)
        => Assert.Equal(expected, CanonicalOwnershipDescriptorIntegrity.Validate(descriptor, StationUid));

    [Fact]
    public void Ownership_fingerprint_covers_content_but_not_generation_time()
    {
        // Generation time is outside the fingerprint: moving GeneratedAtUtc by a day leaves it
        // unchanged, while a new customer name changes it.
        Assert.Equal(Assigned.DescriptorFingerprint, CanonicalOwnershipDescriptorIntegrity.Fingerprint(Assigned with { GeneratedAtUtc = At.AddDays(1) }));
        Assert.NotEqual(Assigned.DescriptorFingerprint, CanonicalOwnershipDescriptorIntegrity.Fingerprint(Assigned with { CustomerName = "Acme2" }));
    }

    /// <summary>
    /// Normalization trims, upper-cases, turns spaces and underscores into hyphens and adds a
    /// missing prefix. Input that cannot form two four-character groups, such as seven characters
    /// or a five-character second group, yields an empty string instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("ZALVORIO-ABCD-EFGH", "ZALVORIO-ABCD-EFGH")]
    [InlineData(" zalvorio abcd_efgh ", "ZALVORIO-ABCD-EFGH")]
    [InlineData("abcd-efgh", "ZALVORIO-ABCD-EFGH")]
    [InlineData("ABCDEFG", "")]
    [InlineData("ZALVORIO-ABCD-EFGHJ", "")]
    [InlineData("  ", "")]
    public void Station_serials_normalize(string raw, string expected) => Assert.Equal(expected, StationIdentity.NormalizeSerial(raw));

    [Fact]
    public void Random_station_serials_are_already_normal()
    {
        var serial = StationIdentity.CreateRandomSerial();
        // Generated serials use an alphabet without I, O, 0 and 1, and normalizing one must return
        // it unchanged.
        Assert.Matches("^ZALVORIO-[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{4}$", serial);
        Assert.Equal(serial, StationIdentity.NormalizeSerial(serial));
    }

    /// <summary>
    /// These rows allow Accepted to Running or Failed and Running to Succeeded. They refuse
    /// skipping Running, moving out of Succeeded and moving Pending straight to Running.
    /// </summary>
    [Theory]
    [InlineData("Accepted", "Running", true)]
    [InlineData("Accepted", "Failed", true)]
    [InlineData("Running", "Succeeded", true)]
    [InlineData("Accepted", "Succeeded", false)]
    [InlineData("Succeeded", "Running", false)]
    [InlineData("Pending", "Running", false)]
    public void Remote_command_transitions(string current, string next, bool allowed)
        => Assert.Equal(allowed, RemoteCommandRules.CanTransition(current, next));

    /// <summary>
    /// Times are minute offsets from At, which is also passed as the current time. A Pending
    /// command is claimable until it expires. An Accepted one becomes claimable again only after
    /// its lease has lapsed (lease at -5), and a Running one is not claimable even then.
    /// </summary>
    [Theory]
    [InlineData("Pending", 10, null, true)]
    [InlineData("Pending", -10, null, false)]
    [InlineData("Accepted", 10, 5, false)]
    [InlineData("Accepted", 10, -5, true)]
    [InlineData("Running", 10, -5, false)]
    public void Remote_commands_are_claimable_while_owed(string status, int expiresInMinutes, int? leaseInMinutes, bool claimable)
        => Assert.Equal(claimable, RemoteCommandRules.IsClaimable(status, At.AddMinutes(expiresInMinutes),
            leaseInMinutes is { } lease ? At.AddMinutes(lease) : null, At));

    [Fact]
    public void Remote_command_types_are_an_exact_allow_list()
    {
        // Membership is exact: a defined constant is in the set, while an undefined name such as
        // "restartapp" is not.
        Assert.Contains(RemoteCommandTypes.PurgeLocalHistory, RemoteCommandTypes.Allowed);
        Assert.DoesNotContain("restartapp", RemoteCommandTypes.Allowed);
    }

    [Fact]
    public void Contracts_round_trip_on_the_wire_by_name()
    {
        // Web options map camelCase names and enum names; the absent oldLoggerAvailability falls
        // back to Available.
        var request = JsonSerializer.Deserialize<LoggerMaintenanceRequest>("""{"operation":"Replace","expectedOwnershipRevision":3}""", JsonSerializerOptions.Web)!;
        Assert.Equal(LoggerMaintenanceOperation.Replace, request.Operation);
        Assert.Equal(OldLoggerAvailability.Available, request.OldLoggerAvailability);
        var placement = new CanonicalStationPlacement(1, StationUid, CanonicalOwnershipDescriptorState.TransitionInProgress, null, "", false);
        var json = JsonSerializer.Serialize(placement);
        // Even with default serializer options the state is written by name, so the string form is
        // set on the contract type itself.
        Assert.Contains("\"TransitionInProgress\"", json);
        Assert.Equal(placement, JsonSerializer.Deserialize<CanonicalStationPlacement>(json));
        Assert.Equal(Assigned, JsonSerializer.Deserialize<CanonicalOwnershipDescriptor>(JsonSerializer.Serialize(Assigned)));

        var ack = JsonSerializer.Serialize(Ack("Frozen", null));
        // The acknowledgement is written with camelCase names without Web options, so the casing
        // is fixed on the record, and it must read back as an equal value.
        Assert.Contains("\"transitionUid\":", ack);
        Assert.Contains("\"outcome\":\"Succeeded\"", ack);
        Assert.Equal(Ack("Frozen", null), JsonSerializer.Deserialize<LifecycleAcknowledgementRequest>(ack));
    }

    [Fact]
    public void Legacy_ownership_approval_is_validated_by_its_annotations()
    {
        var valid = new LegacyOwnershipApprovalRequest("fp", 7, LegacyHistoricalDisposition.Quarantine, At, null, null, null, null, null, "ZALVORIO-ABCD-EFGH", "key-12345", 3);
        // validateAllProperties must be true; otherwise only Required attributes are checked, and
        // the length and range rules below would not run.
        bool Valid(LegacyOwnershipApprovalRequest value) => Validator.TryValidateObject(value, new ValidationContext(value), null, validateAllProperties: true);
        Assert.True(Valid(valid));
        // Each copy breaks one rule: an idempotency key that is too short, or a target unit id of
        // zero.
        Assert.False(Valid(valid with { IdempotencyKey = "short" }));
        Assert.False(Valid(valid with { TargetUnitId = 0 }));
    }

    [Fact]
    public void Records_holding_secrets_redact_them()
    {
        object[] secrets =
        [
            new DeviceGrantResponse(Guid.Empty, "s3cret", At, []),
            new DeviceTokenResponse(Guid.Empty, "s3cret", At),
            new EnrollmentChallengeRequest("s3cret", [], Guid.Empty),
            new CompleteDeviceEnrollmentRequest(Guid.Empty, "s3cret", [], [], Guid.Empty),
        ];
        // A record's default ToString prints every property, so each of these must print its
        // members without the secret text.
        Assert.All(secrets, x => Assert.DoesNotContain("s3cret", x.ToString()));
    }
}
