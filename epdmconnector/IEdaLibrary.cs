/*
 * Declares a lookup for purchased parts, either one by manufacturer and reference or all of them.
 */
using System.Collections.Generic;

namespace epdmconnector
{
    public interface IEdaLibrary
    {
        EdaPurchasedPartModel SearchPartByManufacturerAndReference(string manufacturer, string reference);

        IEnumerable<EdaPurchasedPartModel> SearchParts();
    }
}
