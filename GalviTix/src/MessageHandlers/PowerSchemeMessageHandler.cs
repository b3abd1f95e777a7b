using PAProgramAccess;

namespace MessageHandlers
{
    //Called when the power scheme changes
    public delegate void PowerSchemeEvent(PowerScheme newPersonality);
}
