namespace TimSort
{
}
