using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns a grid of square prefabs shaped as a house or a hut, keeping their rigidbodies so the
/// structure can later be switched between kinematic and dynamic.
/// </summary>
public class HouseBuilder : MonoBehaviour
{
   public BuildType buildType;
   public GameObject squarePrefab;
   public bool hasBuild;

   private List<Rigidbody2D> rigidbodies = new List<Rigidbody2D>();

   public int width = 4;
   public int height = 3;
   public int roofHeight = 3;
   public float squareSize = 1f; // Tamanho de cada quadrado

   public void Build()
   {
      // Builds at most once per builder, and never after the entity has died.
      if (hasBuild) return;
      if (Entity.instance.died) return;
      hasBuild = true;
      BuildStructure();
      // Squares start kinematic so the structure holds its shape until switched to dynamic.
      SetRigidbodiesStatic(true);
   }

   public void BuildStructure()
   {
      if (squarePrefab == null)
      {
         Debug.LogError("Você precisa atribuir um prefab de quadrado ao script!");
         return;
      }

      // Only the latest build's bodies are tracked; squares from an earlier call stay in the scene
      // untracked.
      rigidbodies.Clear(); // Limpar a lista antes de construir

      switch (buildType)
      {
         case BuildType.House:
            BuildHouse();
            break;
         case BuildType.Hut:
            BuildHut();
            break;
      }
   }

   void BuildHouse()
   {
      Vector2 startPosition = transform.position; // Posição inicial da construção

      // Construir a base da casa
      for (int x = 0; x < width; x++)
      {
         Vector2 position = new Vector2(x * squareSize, 0) + startPosition;
         CreateSquare(position);
      }

      // Construir as paredes laterais
      for (int y = 1; y <= height; y++)
      {
         Vector2 leftPosition = new Vector2(0, y * squareSize) + startPosition;
         Vector2 rightPosition = new Vector2((width - 1) * squareSize, y * squareSize) + startPosition;
         CreateSquare(leftPosition);
         CreateSquare(rightPosition);
      }

      // Construir o topo da casa
      for (int x = 0; x < width; x++)
      {
         // The top row sits at height + 1 because the base occupies row 0; with height 3 the walls
         // fill rows 1 to 3 and the top is row 4.
         Vector2 position = new Vector2(x * squareSize, (height + 1) * squareSize) + startPosition;
         CreateSquare(position);
      }

      // Construir o telhado
      int midPoint = width / 2;
      for (int i = 0; i < roofHeight; i++)
      {
         // Each roof row narrows by one square per side around the centre; with width 4 and
         // roofHeight 3 the rows span x -0..4, then 1..3, then 2, starting on the top row itself.
         int leftRoofEdge = midPoint - (roofHeight - 1 - i);
         int rightRoofEdge = midPoint + (roofHeight - 1 - i);

         for (int x = leftRoofEdge; x <= rightRoofEdge; x++)
         {
            Vector2 roofPosition = new Vector2(x * squareSize, (height + 1 + i) * squareSize) + startPosition;
            CreateSquare(roofPosition);
         }
      }
   }

   void BuildHut()
   {
      Vector2 startPosition = transform.position; // Posição inicial da construção

      int midPoint = width / 2; // Ponto médio da largura

      // Construir a pirâmide com base nos parâmetros width (largura) e height (altura)
      for (int i = 0; i < height; i++)
      {
         // Calcular o número de quadrados na linha atual, baseado na largura (width)
         int leftEdge = midPoint - i; // Expansão para a esquerda
         // Row i spans midPoint +/- i, clamped to the width, and rows go downward from the start
         // position; with width 5 and height 3 the rows are 2, 1..3, 0..4.
         int rightEdge = midPoint + i; // Expansão para a direita

         // Assegurar que a pirâmide não ultrapasse os limites de width (largura)
         leftEdge = Mathf.Max(0, leftEdge);
         rightEdge = Mathf.Min(width - 1, rightEdge);

         // Construir cada linha da pirâmide
         for (int x = leftEdge; x <= rightEdge; x++)
         {
            // Calcular a posição com base na largura e altura (descendo a pirâmide)
            Vector2 position = new Vector2(x * squareSize, -(i * squareSize)) + startPosition;
            CreateSquare(position);
         }
      }
   }


   void CreateSquare(Vector2 position)
   {
      // Squares are parented to the builder so they move and are destroyed with it.
      GameObject square = Instantiate(squarePrefab, transform);
      square.transform.position = position;
      // Scale follows squareSize so adjacent squares touch exactly at the chosen spacing.
      square.transform.localScale = Vector3.one * squareSize;
      square.transform.rotation = Quaternion.identity;

      Rigidbody2D rb = square.GetComponent<Rigidbody2D>();
      if (rb == null)
      {
         rb = square.AddComponent<Rigidbody2D>();
      }

      rb.bodyType = RigidbodyType2D.Kinematic; // Inicialmente estático
      rb.interpolation = RigidbodyInterpolation2D.Interpolate; // Melhorar suavidade de movimento

      if (square.GetComponent<BoxCollider2D>() == null)
      {
         square.AddComponent<BoxCollider2D>();
      }

      rigidbodies.Add(rb); // Adicionar à lista
   }

   public void SetRigidbodiesStatic(bool isStatic)
   {
      foreach (var rb in rigidbodies)
      {
         rb.bodyType = isStatic ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
      }
   }

   public void ToggleRigidbodiesState()
   {
      // The first body stands for the whole set; an empty list counts as dynamic, so toggling it
      // only iterates nothing.
      bool isCurrentlyStatic = rigidbodies.Count > 0 && rigidbodies[0].bodyType == RigidbodyType2D.Kinematic;
      SetRigidbodiesStatic(!isCurrentlyStatic);
   }
}
