// Stand-in for the types of the DevScope.CartaoDeCidadao library that LeitorCC uses: only the
// members it reads.
using System;

namespace DevScope.CartaoDeCidadao
{
    public class Id
    {
        public string Name, FirstName, Sex, Height, Nationality, BirthDate, CardNumber, ExpiryDate,
            Country, FirstNameFather, NameFather, FirstNameMother, NameMother, Notes, NIF, NSS, SNS,
            CardVersion, DeliveryDate, DeliveryEntity, DocumentType, Locale;
    }

    public class Address
    {
        public string DistrictDescription, MunicipalityDescription, FreguesiaDescription,
            StreetTypeAbbreviation, StreetType, Street, BuildingAbbreviation, Building, Door, Floor,
            Side, Place, Locality, CP4, CP3, Postal;
    }

    public enum ResultCode
    {
        SCARD_W_REMOVED_CARD,
        SCARD_E_NO_SMARTCARD,
        E_PIN_INVALIDO,
        SCARD_W_WRONG_CHV,
        E_BAD_LEN,
        E_BAD_PARAM,
        SCARD_E_SHARING_VIOLATION,
        E_NO_CARD,
        E_IN_USE,
        SCARD_E_NO_READERS_AVAILABLE,
        E_CARD_BEHAVIOR
    }

    public enum ExitMode
    {
        LeaveCard
    }

    public class EIDPTException : Exception
    {
        public ResultCode ErrorCode { get; private set; }

        public EIDPTException(ResultCode errorCode) : base("Erro do cartão: " + errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    // LeitorCCidadao only holds private fields of these two.
    public class ProxyInfo
    {
    }

    public class SCWatcher
    {
    }
}
