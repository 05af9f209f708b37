/*
 * Spawns floating text at a world position and animates it away. A single persistent instance is
 * kept, and a second copy destroys its own object in Awake. InstantiateNumber creates the prefab,
 * optionally pins it to a parent through its Pin component, and writes the text and colour into
 * the first TMP_Text found in it. AnimateNumber then runs a tween sequence that destroys the
 * object when it ends.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;

public class NumberManager : MonoBehaviour
{
    public static NumberManager Instance { get; private set; }

    [Header("Prefab do Número")]
    [SerializeField] private GameObject numberPrefab;

    [Header("Configuração da Animação")]
    [SerializeField] private float popScale = 1.5f;
    [SerializeField] private float popDuration = 0.2f;
    [SerializeField] private float moveUpDistance = 1.5f;
    [SerializeField] private float fadeDuration = 0.8f;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void InstantiateNumber(string quantity, Vector2 position, Color color, Transform parent = null)
    {
        if (numberPrefab == null)
        {
            Debug.LogError("NumberPrefab não está atribuído no NumberManager!");
            return;
        }

        // Instanciar o prefab no mundo
        GameObject numberInstance = Instantiate(numberPrefab, position, Quaternion.identity);

        if (parent != null)
        {
            var pin = numberInstance.GetComponent<Pin>();
             pin.PinTo(parent);
        }

        TMP_Text textComponent = numberInstance.GetComponentInChildren<TMP_Text>();

        if (textComponent != null)
        {
            textComponent.color = color;
            textComponent.text = quantity;
        }

        else
        {
            Debug.LogError("O prefab não possui um componente TextMeshPro!");
            return;
        }

        AnimateNumber(numberInstance, textComponent);
    }

    private void AnimateNumber(GameObject numberInstance, TMP_Text textComponent)
    {
        // SetUpdate(true) runs the sequence independently of Time.timeScale, so the number still
        // animates when the time scale is zero.
        var sequence = DOTween.Sequence().SetUpdate(true);

        // Inicialmente aumenta o tamanho (pop)
        sequence.Append(textComponent.transform.DOScale(popScale, popDuration).SetEase(Ease.OutBack));
        // Join attaches the rise and fade below to this shrink step, so with the defaults they
        // start at 0.2 s and end at 1.0 s, when OnComplete destroys the object.
        sequence.Append(textComponent.transform.DOScale(1f, popDuration).SetEase(Ease.InBack)); // Voltar ao tamanho original

        // Move para cima e desaparece ao mesmo tempo
        sequence
            .Join(textComponent.rectTransform.DOAnchorPosY(textComponent.rectTransform.anchoredPosition.y + moveUpDistance, fadeDuration).SetEase(Ease.OutQuad))
            .Join(textComponent.DOFade(0f, fadeDuration));

        // Destruir o objeto após a animação
        sequence.OnComplete(() =>
        {
            Destroy(numberInstance);
        });
    }
}
