namespace FMOD
{
}
