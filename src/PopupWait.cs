using UnityEngine;

// 무한 로딩용 팝업 스크립트
public class PopupWait : MonoBehaviour 
{
}
