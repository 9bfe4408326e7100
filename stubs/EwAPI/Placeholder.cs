namespace EwAPI { }
