namespace TE.Logging
{
}
