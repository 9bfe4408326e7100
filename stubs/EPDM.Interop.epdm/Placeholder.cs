namespace EPDM.Interop.epdm { }
