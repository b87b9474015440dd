namespace SoltaVex.Hatched.Features.Sequences.Graph
{
}
