/*
 * Language codes used as enum names; zh_tw and en_ca add a region after an underscore, and tr is
 * zero.
 */
namespace epdmconnector
{
    public enum SweLanguage
    {
        tr,
        de,
        cs,
        ko,
        it,
        zh,
        zh_tw,
        en,
        en_ca,
        pl,
        fr,
        pt,
        ru,
        ja,
        nl,
        es
    }
}
