using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Xunit;

namespace Backend.Tests.Model
{
    public class BinaryRoundTripTests
    {
        /// <summary>
        /// Writes the value to memory and reads it back into the empty instance. The stream
        /// position must then equal the length, so a field that is written but not read, or read
        /// but not written, fails the test.
        /// </summary>
        private static T RoundTrip<T>(ISerializableData value, T empty) where T : ISerializableData
        {
            using var stream = new MemoryStream();
            // The permission files use two bytes per character.
            value.serialize(new BinaryWriter(stream, Encoding.Unicode));
            stream.Position = 0;
            empty.deserialize(new BinaryReader(stream, Encoding.Unicode));
            Assert.Equal(stream.Length, stream.Position);
            return empty;
        }

        /// <summary>
        /// Each call uses a fresh GUID, so two ids built from the same number are still distinct.
        /// </summary>
        private static ElementPermissionId ElementIdOf(int id) => new ElementPermissionId(new GUIDValue(Guid.NewGuid()), new OriginalElementId(id));

        [Fact]
        public void PermissionUpdatesSurviveTheBinaryForm()
        {
            var users = new UserTable();
            var alice = users.addName(new UserName("alice"));
            var element = ElementIdOf(7);
            var request = new ElementPermissionRequest(new PermissionRequestId(new GUIDValue(Guid.NewGuid())), alice, new TimeStamp(42),
                new ElementPermissionIdSet { element });
            var pack = new RequestsPack
            {
                Requests = new List<ElementPermissionRequest> { request },
                ReadableElementInfoMap = new Dictionary<ElementPermissionId, ReadableElementInfo> { { element, new ReadableElementInfo() } }
            };
            var record = new PermissionRecord(element, new ElementPermissionInfoExt(new EpisodeId(3), alice, UserId.NoOne));
            var transaction = new PermissionsTransactionId(new PermissionsIdentity(), new TransactionId(9));
            var relinquished = new PermissionsRelinquishUpdateData(new HashSet<ElementPermissionId> { ElementIdOf(8) },
                new List<PermissionRecord> { record }, new List<PermissionRecord>(), users, pack, transaction);

            // The round-tripped copy must carry every part: the relinquished ids, the changed
            // records, the user table, the requests pack and the transaction id.
            var copy = RoundTrip(relinquished, new PermissionsRelinquishUpdateData());

            Assert.Single(copy.RelinquishedElementIds);
            Assert.Equal(record, copy.ChangedElementPermissionRecords.Single());
            Assert.True(copy.NewUserTable.getName(alice, out var name));
            Assert.Equal("alice", name.asString());
            Assert.Equal(request, copy.RequestsPack.Requests.Single());
            Assert.Equal(element, copy.RequestsPack.ReadableElementInfoMap.Keys.Single());
            Assert.Equal(transaction, copy.LatestPermTransactionId);

            // The last argument is null and RequestPlaced must come back null. The copy still has
            // a transaction id whose identity equals that of a new PermissionsIdentity.
            var checkout = RoundTrip(new PermissionsElementCheckoutUpdateData(new List<PermissionRecord>(), new List<PermissionRecord>(), users, pack, null),
                new PermissionsElementCheckoutUpdateData());
            Assert.Null(checkout.RequestPlaced);
            Assert.Equal(transaction.PermssionsIdentity, checkout.LatestPermTransactionId.PermssionsIdentity);
        }

        [Fact]
        public void UserIdsKeepTheirMeaning()
        {
            Assert.True(RoundTrip(UserId.NoOne, new UserId()).isNoOne());
            Assert.True(RoundTrip(UserId.Unassigned, new UserId()).isUnassigned());
            Assert.False(UserId.Unassigned.isValid());
            Assert.Equal(5, RoundTrip(new UserId(5), new UserId()).asShort());
            Assert.True(new UserId(2).CompareTo(new UserId(1)) > 0);
            // Asking the table about NoOne throws instead of returning false.
            Assert.Throws<ArithmeticException>(() => new UserTable().has(UserId.NoOne));
        }

        [Fact]
        public void AccessTokenKeepsItsGuid()
        {
            var token = new ModelDataAccessToken(new GUIDValue(Guid.NewGuid()), new EpisodeGuid(new GUIDValue(Guid.NewGuid())));

            var copy = RoundTrip(token, new ModelDataAccessToken());

            Assert.Equal(token, copy);
            Assert.Equal(token.AccessGuid, copy.AccessGuid);

            var resource = new ModelDataResourceInfo(new ModelDataResourceId(ModelDataResourceType.ElementTable, 4), 2);
            Assert.Equal(resource, RoundTrip(resource, new ModelDataResourceInfo()));
        }

        [Fact]
        public void IdsAndTokensHashAndCompareByTheirCurrentData()
        {
            var moved = ElementIdOf(1);
            var target = ElementIdOf(2);
            // The hash is taken before assign changes the data. The set lookup below succeeds only
            // if the hash follows the current data rather than the first computed value.
            _ = moved.GetHashCode();
            moved.assign(target);
            Assert.Contains(moved, new HashSet<ElementPermissionId> { target });

            // Each call builds a separate but equal token. Equality, hash and ordering must all
            // agree across those separate instances.
            ServiceModelSessionToken Token() => new ServiceModelSessionToken(new ModelIdentity(new GUIDValue(Guid.Empty)), "user", "", "", "machine", "op")
                { LocalCopyGUID = null, ModelVersionUrn = null };
            var token = Token();
            Assert.Equal(Token().GetHashCode(), token.GetHashCode());
            Assert.True(token.Equals(Token()));
            Assert.Equal(0, token.CompareTo(Token()));

            var editing = new EditingRequestsData { ElemCountToGrant = 5 };
            // The same type must also survive the data contract serializer, not only the binary
            // form.
            var serializer = new DataContractSerializer(typeof(EditingRequestsData));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, editing);
            stream.Position = 0;
            Assert.Equal(5, ((EditingRequestsData)serializer.ReadObject(stream)).ElemCountToGrant);
        }
    }
}
