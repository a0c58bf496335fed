namespace TE.Graphics
{
}
