using UnityEngine;

public class IcentivizedAdListener : MonoBehaviour 
{
	public enum REWARD {CONTINUE};
	
	public static REWARD reward;
}
