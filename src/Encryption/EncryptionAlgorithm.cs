/*
 * Names four cipher choices, numbered 1 to 4 in declared order.
 */
using System.Security.Cryptography;


namespace Fetch.Common.Encryption
{
	/// <summary>
	/// 加密的算法.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		Des = 1,
		Rc2,
		Rijndael,
		TripleDes
	}

	
}
