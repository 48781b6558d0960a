// Stand-in for the Pkcs11Interop 3.x high-level classes (Net.Pkcs11Interop.HighLevelAPI: Pkcs11,
// Slot, Session, ObjectHandle, ObjectAttribute, Mechanism, LibraryInfo, SlotInfo, TokenInfo,
// TokenFlags), which 003 and 006 are written for. Only NuGet's Pkcs11Interop 5.3.0 is served, and
// it has only I* interfaces here, so each class below wraps the 5.3.0 object made through
// Pkcs11InteropFactories and hands every call to it. Only the members the callers use exist.
// Enums (CKA, CKO, CKU, ...) and Pkcs11Exception are 5.3.0's own, from Net.Pkcs11Interop.Common.
//
// HSM login mapping: the Utimaco HSM that 006 talks to logs in with its own user type 0x83 and the
// string "USR_xxxx,PIN" (HSMUtil.getLoginString). SoftHSM2, which stands in for the HSM here, has no
// such user type, so Session.Login maps that one login to CKU_USER with the PIN part (after the
// first comma). Every other login goes to the module unchanged.
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;

namespace Net.Pkcs11Interop.HighLevelAPI
{
    public class Pkcs11 : IDisposable
    {
        internal static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        private readonly IPkcs11Library _library;

        public Pkcs11(string libraryPath, bool useOsLocking)
        {
            _library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, libraryPath,
                useOsLocking ? AppType.MultiThreaded : AppType.SingleThreaded);
        }

        public LibraryInfo GetInfo() => new LibraryInfo(_library.GetInfo());

        public List<Slot> GetSlotList(bool tokenPresent) =>
            _library.GetSlotList(tokenPresent ? SlotsType.WithTokenPresent : SlotsType.WithOrWithoutTokenPresent)
                .ConvertAll(s => new Slot(s));

        public void Dispose() => _library.Dispose();
    }

    public class LibraryInfo
    {
        private readonly ILibraryInfo _info;
        internal LibraryInfo(ILibraryInfo info) { _info = info; }
        public string CryptokiVersion => _info.CryptokiVersion;
        public ulong Flags => _info.Flags;
        public string LibraryDescription => _info.LibraryDescription;
        public string LibraryVersion => _info.LibraryVersion;
        public string ManufacturerId => _info.ManufacturerId;
    }

    public class Slot
    {
        private readonly ISlot _slot;
        internal Slot(ISlot slot) { _slot = slot; }

        public SlotInfo GetSlotInfo() => new SlotInfo(_slot.GetSlotInfo());
        public TokenInfo GetTokenInfo() => new TokenInfo(_slot.GetTokenInfo());
        public Session OpenSession(bool readOnly) =>
            new Session(_slot.OpenSession(readOnly ? SessionType.ReadOnly : SessionType.ReadWrite));
        public void CloseAllSessions() => _slot.CloseAllSessions();
    }

    public class SlotInfo
    {
        private readonly ISlotInfo _info;
        internal SlotInfo(ISlotInfo info) { _info = info; }
        public ulong SlotId => _info.SlotId;
    }

    public class TokenInfo
    {
        private readonly ITokenInfo _info;
        internal TokenInfo(ITokenInfo info) { _info = info; }
        public string Label => _info.Label;
        public string ManufacturerId => _info.ManufacturerId;
        public TokenFlags TokenFlags => new TokenFlags(_info.TokenFlags);
    }

    public class TokenFlags
    {
        private readonly ITokenFlags _flags;
        internal TokenFlags(ITokenFlags flags) { _flags = flags; }
        public bool UserPinCountLow => _flags.UserPinCountLow;
        public bool UserPinFinalTry => _flags.UserPinFinalTry;
        public bool UserPinLocked => _flags.UserPinLocked;
    }

    public class Session : IDisposable
    {
        private const ulong HsmCryptoUser = 0x83;
        private readonly ISession _session;
        internal Session(ISession session) { _session = session; }

        public void Login(CKU userType, string pin)
        {
            // See the top of this file: the HSM's crypto-user login becomes a CKU_USER login.
            if ((ulong)userType == HsmCryptoUser && pin != null && pin.StartsWith("USR_") && pin.Contains(","))
            {
                userType = CKU.CKU_USER;
                pin = pin.Substring(pin.IndexOf(',') + 1);
            }
            _session.Login(userType, pin);
        }

        public void Logout() => _session.Logout();

        public List<ObjectHandle> FindAllObjects(List<ObjectAttribute> attributes) =>
            _session.FindAllObjects(attributes.ConvertAll(a => a.Inner)).ConvertAll(h => new ObjectHandle(h));

        public List<ObjectAttribute> GetAttributeValue(ObjectHandle objectHandle, List<CKA> attributes) =>
            _session.GetAttributeValue(objectHandle.Inner, attributes).ConvertAll(a => new ObjectAttribute(a));

        public byte[] Sign(Mechanism mechanism, ObjectHandle keyHandle, byte[] data) =>
            _session.Sign(mechanism.Inner, keyHandle.Inner, data);

        public void Verify(Mechanism mechanism, ObjectHandle keyHandle, byte[] data, byte[] signature, out bool isValid) =>
            _session.Verify(mechanism.Inner, keyHandle.Inner, data, signature, out isValid);

        public void CloseSession() => _session.CloseSession();

        public void Dispose() => _session.Dispose();
    }

    public class ObjectHandle
    {
        internal readonly IObjectHandle Inner;
        internal ObjectHandle(IObjectHandle handle) { Inner = handle; }
    }

    public class ObjectAttribute
    {
        internal readonly IObjectAttribute Inner;
        internal ObjectAttribute(IObjectAttribute attribute) { Inner = attribute; }

        public ObjectAttribute(CKA type, CKO value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value)) { }
        public ObjectAttribute(CKA type, CKC value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value)) { }
        public ObjectAttribute(CKA type, CKK value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value)) { }
        public ObjectAttribute(CKA type, string value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value)) { }
        public ObjectAttribute(CKA type, byte[] value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value)) { }

        public byte[] GetValueAsByteArray() => Inner.GetValueAsByteArray();
    }

    public class Mechanism : IDisposable
    {
        internal readonly IMechanism Inner;
        public Mechanism(CKM type) { Inner = Pkcs11.Factories.MechanismFactory.Create(type); }
        public void Dispose() => Inner.Dispose();
    }
}
