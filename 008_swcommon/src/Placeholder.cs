namespace SW.Common { }
