/// <summary>
/// Distinguishes synchronous from asynchronous execution, with Synchronous as default value.
/// </summary>
internal enum ExecutionMode
{
	Synchronous,
	Asynchronous
}
